/*
 * Loads a stored match by the id passed on a new navigation, fills the editable fields inherited
 * from the base class, and on save sends a complete VisitInstance that replaces the stored one.
 * Loading fetches on a worker thread, then assigns every bound property inside a main-thread
 * callback. Saving uploads and updates on a worker, then returns to the main thread only to
 * navigate back. ExistingVisitInstance is the state shared by these paths: loading sets it, saving
 * copies values from it, and IsDirty compares the current fields against it.
 */
using RalteLix.Common.Communication;
using RalteLix.Common.Models.Tx;
using RalteLix.Messages;
using RalteLix.Models;
using RalteLix.Services.Interfaces;
using RalteLix.ViewModels.Partials;
using Prism.Navigation;
using Syncfusion.DataSource.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using TinyMessenger;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace RalteLix.ViewModels
{
    /// <summary>
    /// Edits an existing match. The stored VisitInstance supplies the ids and original image, which
    /// are copied unchanged into the update.
    /// </summary>
    public class EditMatchViewModel : BaseEditableMatchViewModel
    {
        /// <summary>
        /// Assigned by LoadMatchDetails from the visits service. SaveChanges copies VisitId,
        /// ActivityId and, when groundImageDataChanged is false, ImageUri from it, and IsDirty uses
        /// it as the baseline.
        /// </summary>
        private VisitInstance ExistingVisitInstance;

        public EditMatchViewModel(IAnalyticsLoggingService analyticsLoggingService,
                                  INavigationService navigationService,
                                  IErrorService notifications,
                                  IAuthenticationService authentication,
                                  IUserRegionService userRegions,
                                  IProfileService profiles,
                                  IAvatarService avatars,
                                  IClubDataService clubs,
                                  IVisitsService visits,
                                  ITinyMessengerHub messaging,
                                  IFeedService feedSvc) : base(analyticsLoggingService, navigationService, notifications, authentication, userRegions, profiles, avatars, clubs, visits, messaging, feedSvc)
        {
            // Binds the save button to SaveChanges, so each press runs the whole upload, update
            // and navigation sequence.
            SaveClickedCommand = new AsyncCommand(SaveChanges);

        }

        async Task SaveChanges()
        {
            IsSaving = true;
            // A match cannot be saved without both clubs and a ground. IsSaving is reset so the
            // button becomes usable again.
            if (SelectedVisitingClub == null || SelectedHomeClub == null || SelectedGround == null)
            {
                IsSaving = false;
                return;
            }

            try
            {
            // The try around this awaited task catches failures from the uploads and the update.
            // It logs them and clears IsSaving so the user can press save again.
            await Task.Run(async () =>
            {
                var editedPhotos = new List<Photo>();
                // Photos with raw data are new and get uploaded. Untouched photos reuse their
                // stored Photo. The Add placeholder has neither and is skipped.
                foreach (var photo in Photos)
                {
                    if (photo.RawImageData != null)
                    {
                        var uploadedImage = await Visits.UploadVisitInstanceImage(photo.RawImageData);
                        // A new Photo is tied to the chosen ground and the current user, with the
                        // Uri and orientation returned by the upload.
                        editedPhotos.Add(new Photo
                        {
                            GroundId = SelectedGround.Id,
                            Uri = uploadedImage.Uri,
                            IsLandscape = uploadedImage.IsLandscape,
                            CreatedById = Authentication.CurrentUser.Id,
                            CreatedUtc = DateTime.UtcNow
                        });
                    }
                    else if (photo.OriginalPhoto != null)
                    {
                        // Reusing the loaded object sends back whatever it held when the match was
                        // loaded.
                        editedPhotos.Add(photo.OriginalPhoto);
                    }
                }
                // The first photo in list order becomes the main image. With no photos it is the
                // empty string.
                var mainPhotoUri = editedPhotos.Any() ? editedPhotos.First().Uri : string.Empty;
                // Id is the MatchId from navigation, so the update targets the same match. For
                // example, if groundImageDataChanged is false, ImageUri keeps the stored value
                // even when photos were removed. If it is true and the first real photo is new,
                // that photo's uploaded Uri becomes the image, because the Add placeholder at
                // index 0 was skipped.
                var vi = new VisitInstance
                {
                    Id = MatchId,
                    AwayTeamGoals = VisitorGoals,
                    HomeTeamGoals = HomeGoals,
                    Date = Date,
                    ClubVisitingId = SelectedVisitingClub.Id,
                    ClubHomeId = SelectedHomeClub.Id,
                    GroundId = SelectedGround.Id,
                    Notes = Notes,
                    UserId = Authentication.CurrentUser.Id,
                    ImageUri = groundImageDataChanged ? mainPhotoUri : ExistingVisitInstance.ImageUri,
                    VisitId = ExistingVisitInstance.VisitId,
                    ActivityId = ExistingVisitInstance.ActivityId,
                    CompetitionType = GetCompetitionType(),
                    Photos = editedPhotos
                };

                // If this throws, the catch below runs, and neither the message nor the navigation
                // happens.
                await Visits.UpdateVisitInstance(vi);

                // The publish is not awaited. Listeners may handle it after the page has gone
                // back.
                Messaging.PublishAsync<MatchUpdatedMessage>(new MatchUpdatedMessage(new MatchViewModel(vi, NavigationService)
                {
                    ClubVisiting = SelectedVisitingClub.ClubSource,
                    ClubHome = SelectedHomeClub.ClubSource
                }));
                // Navigation must run on the UI thread. IsSaving is reset only after the back
                // navigation completes.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Passes updatevisit set to true to the page being returned to.
                    var updateNavParams = new NavigationParameters();
                    updateNavParams.Add("updatevisit", true);
                    await NavigationService.GoBackAsync(updateNavParams);
                    IsSaving = false;
                });
            });
            }
            catch (Exception e)
            {
                // Failures are sent to App Center crash reporting, and no message is shown to the
                // user.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
                IsSaving = false;
            }
        }

        /// <summary>
        /// The worker task is started and not awaited. IsLoading stays true until the main-thread
        /// block finishes filling the fields.
        /// </summary>
        private void LoadMatchDetails()
        {
            IsLoading = true;
            Task.Run(async () =>
            {
                try
                {
                    // Any failure while loading leaves this page, because the editor cannot work
                    // without the existing instance.
                    ExistingVisitInstance = await Visits.VisitsInstance(Authentication.CurrentUser.Id, MatchId);

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {


                            // Only the id and name of the stored ground are copied into the
                            // selection.
                            SelectedGround = new BasicGroundViewModel
                            {
                                Id = ExistingVisitInstance.Ground.Id,
                                Name = ExistingVisitInstance.Ground.Name,
                            };

                            this.HomeGoals = ExistingVisitInstance.HomeTeamGoals;
                            this.VisitorGoals = ExistingVisitInstance.AwayTeamGoals;
                            // The string fields are filled from the numeric goals so the entry
                            // boxes show the loaded score.
                            StringVisitorGoals = VisitorGoals.ToString();
                            StringHomeGoals = HomeGoals.ToString();
                            this.Date = ExistingVisitInstance.Date;
                            Notes = ExistingVisitInstance.Notes;
                            MyPhoto = ExistingVisitInstance.ImageUri;
                            // Each club selection wraps the stored club data together with the
                            // services and the current user id.
                            SelectedHomeClub = new ClubViewModel(Messaging, Visits, Authentication.CurrentUser.Id, ExistingVisitInstance.ClubHome);
                            SelectedVisitingClub = new ClubViewModel(Messaging, Visits, Authentication.CurrentUser.Id, ExistingVisitInstance.ClubVisiting);
                            SetCompetitionType(ExistingVisitInstance.CompetitionType);
                            // Each stored photo becomes a Display placeholder that keeps its
                            // original Photo, which is what SaveChanges sends back when the
                            // placeholder has no raw data. A null photo list yields an empty
                            // collection.
                            this.Photos = ExistingVisitInstance.Photos?
                                .Select(p =>
                                {
                                    return new PhotoPlaceholderViewModel
                                    {
                                        OriginalPhoto = p,
                                        IsLandscape = p.IsLandscape,
                                        Type = PhotoPlaceholderType.Display,
                                        Photo = p.Uri
                                    };
                                }).ToObservableCollection() ?? new ObservableCollection<PhotoPlaceholderViewModel>();
                            // The count is taken before the Add placeholder is inserted at index
                            // 0, so it counts real photos only.
                            OriginalImageCount = Photos.Count();
                            // For example, three stored photos give an OriginalImageCount of 3 and
                            // a Photos list of four entries, with Add at index 0.
                            Photos.Insert(0, new PhotoPlaceholderViewModel
                            {
                                Type = PhotoPlaceholderType.Add
                            });
                            IsLoading = false;
                        }
                        catch (Exception e)
                        {
                            Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
                            // Leaves the page if filling the fields throws, for example when the
                            // stored instance has no Ground.
                            NavigationService.GoBackAsync();
                        }

                    });
                }
                catch (Exception e)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
                    Device.BeginInvokeOnMainThread(async () => await NavigationService.GoBackAsync());
                }



            });

        }


        /// <summary>
        /// Read from the navigation parameters. It is the key for loading and the Id of the updated
        /// instance.
        /// </summary>
        private Guid MatchId { get; set; }
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // Coming back to this page from another does not count as New, so in-progress edits
            // are not overwritten by a reload.
            if (parameters.GetNavigationMode() == NavigationMode.New)
            {
                MatchId = parameters.GetValue<Guid>("matchId");
                LoadMatchDetails();
            }
            LogScreenView("Match - Edit");
        }

        /// <summary>
        /// Notes uses the static String.Equals, so null on either side compares without throwing,
        /// and two nulls count as equal. For example, changing only the home goals from 2 to 3
        /// makes HomeTeamGoals.Equals(3) false, so the method returns true.
        /// </summary>
        protected override bool IsDirty()
        {
            // The photo list is compared only through groundImageDataChanged. Club and ground ids
            // use ?. so a cleared selection counts as a change instead of throwing.
            return !String.Equals(ExistingVisitInstance.Notes, Notes)
                        || !ExistingVisitInstance.Date.Equals(Date)
                        || !ExistingVisitInstance.AwayTeamGoals.Equals(VisitorGoals)
                        || !ExistingVisitInstance.HomeTeamGoals.Equals(HomeGoals)
                        || !ExistingVisitInstance.ClubHomeId.Equals(SelectedHomeClub?.Id)
                        || !ExistingVisitInstance.ClubVisitingId.Equals(SelectedVisitingClub?.Id)
                        || !ExistingVisitInstance.CompetitionType.Equals(GetCompetitionType())
                        || !ExistingVisitInstance.GroundId.Equals(SelectedGround?.Id)
                        || groundImageDataChanged;
        }
    }
}
