/*
 * Lets the user record a match they attended, saving the chosen clubs, ground, score, date, notes
 * and photos as a visit record. SaveChanges runs on a worker thread. It uploads each new photo
 * through the visits service and builds the visit with the first upload as its main image. It then
 * stores the visit and publishes a message carrying a MatchViewModel for it. The follow-up
 * navigation runs on the UI thread and depends on flags that OnNavigatedTo captures on a fresh
 * open. On a later back navigation, OnNavigatedTo reads a switch action and moves to another page
 * or tab.
 */
using RalteLix.Common.Communication;
using RalteLix.Common.Models.Tx;
using RalteLix.Messages;
using RalteLix.Services;
using RalteLix.Services.Interfaces;
using RalteLix.ViewModels.Partials;
using Plugin.Media;
using Prism.Common;
using Prism.Navigation;
using Prism.Navigation.TabbedPages;
using Syncfusion.ListView.XForms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using TinyMessenger;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace RalteLix.ViewModels
{
    /// <summary>
    /// The edit state used here (selected clubs and ground, goals, date, notes, photos) is
    /// inherited from BaseEditableMatchViewModel; this subclass adds the create-and-navigate flow.
    /// </summary>
    public class AddMatchViewModel : BaseEditableMatchViewModel
    {
        private IErrorService errorSvc;
        /// <summary>
        /// True when the opener passed a canGoBack key; it decides between returning to the
        /// previous page and opening MatchAddedPage after a save.
        /// </summary>
        private bool _canGoBack;
        /// <summary>
        /// Set on a fresh open when the parameters contain fromAnalytics; it picks the follow-up
        /// action offered on MatchAddedPage.
        /// </summary>
        private bool fromAnalytics;

        public AddMatchViewModel(
            IAnalyticsLoggingService analyticsLoggingService,
            INavigationService navigationService,
            IErrorService notifications,
            IAuthenticationService authentication,
            IUserRegionService userRegions,
            IProfileService profiles,
            IAvatarService avatars,
            IClubDataService clubs,
            IVisitsService visits,
            ITinyMessengerHub messaging,
            IFeedService feedSvc,
            IErrorService errorService)
            : base(
                  analyticsLoggingService,
                  navigationService,
                  notifications,
                  authentication,
                  userRegions,
                  profiles,
                  avatars,
                  clubs,
                  visits,
                  messaging,
                  feedSvc)
        {
            errorSvc = errorService;
            SaveClickedCommand = new AsyncCommand(SaveChanges);

            // Starts in the loading state; OnNavigatedTo clears it once the parameters have been
            // read.
            IsLoading = true;

            // Defaults the competition to league; OnNavigatedTo sets it again on each fresh open.
            IsLeague = true;
        }

        private async Task SaveChanges()
        {
            IsSaving = true;

            // A visit needs both clubs and a ground. Without any of them the save ends quietly,
            // and the saving flag is cleared so saving can be tried again.
            if (SelectedVisitingClub == null || SelectedHomeClub == null || SelectedGround == null)
            {
                IsSaving = false;
                return;
            }

            await Task.Run(async () =>
            {
                try
                {
                    var newPhotos = new List<Photo>();

                    // Only photos holding RawImageData are uploaded, one after another, so three
                    // new photos mean three sequential upload calls.
                    foreach (var p in Photos)
                    {
                        if (p.RawImageData != null)
                        {
                            var addedPhoto = await Visits.UploadVisitInstanceImage(p.RawImageData);
                            newPhotos.Add(new Photo
                            {
                                GroundId = SelectedGround.Id,
                                Uri = addedPhoto.Uri,
                                IsLandscape = addedPhoto.IsLandscape,
                                CreatedById = Authentication.CurrentUser.Id,
                                CreatedUtc = DateTime.UtcNow
                            });
                        }
                    }

                    // The first uploaded photo becomes the visit's main image; with no new photos
                    // the image URI is left as an empty string.
                    string mainImage = newPhotos.Any() ? newPhotos.First().Uri : string.Empty;

                    var vi = new VisitInstance
                    {
                        AwayTeamGoals = VisitorGoals,
                        HomeTeamGoals = HomeGoals,
                        Date = Date,
                        ClubVisitingId = SelectedVisitingClub.Id,
                        ClubHomeId = SelectedHomeClub.Id,
                        GroundId = SelectedGround.Id,
                        Notes = Notes,
                        UserId = Authentication.CurrentUser.Id,
                        ImageUri = mainImage,
                        CompetitionType = GetCompetitionType(),
                        Photos = newPhotos
                    };

                    // The id returned by the store is assigned to the published view model
                    // explicitly.
                    var newId = await Visits.AddVisitsInstance(vi);

                    var addedMatchVm = new MatchViewModel(vi, this.NavigationService)
                    {
                        ClubVisiting = this.SelectedVisitingClub.ClubSource,
                        ClubHome = this.SelectedHomeClub.ClubSource
                    };
                    addedMatchVm.Id = newId;
                    // Subscribers elsewhere learn of the new match through this message, which is
                    // sent before any navigation starts.
                    Messaging.PublishAsync(new MatchAddedMessage(addedMatchVm));

                    // Navigation and property changes are pushed to the UI thread because this
                    // code runs inside Task.Run.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        var parameters = new NavigationParameters();
                        parameters.Add("refresh", true);
                        parameters.Add("showMatchAdded", true);
                        // With canGoBack, this returns to the previous page with refresh and
                        // showMatchAdded flags. Otherwise it resets the form and opens
                        // MatchAddedPage with the ground and a follow-up action.
                        if (CanGoBack)
                        {
                            await NavigationService.GoBackAsync(parameters);
                        }
                        else
                        {
                            var addParams = new NavigationParameters();
                            addParams.Add("ground", new GroundBasic()
                            {
                                Name = SelectedGround.Name,
                                Id = SelectedGround.Id,
                                HomeOf = SelectedGround.ClubNames
                            });
                            if (fromAnalytics)
                            {
                                addParams.Add("switchAction", "switchToAnalytics");
                                addParams.Add("switchText", "View stats");
                            }
                            else
                            {
                                addParams.Add("switchAction", "switchToFeed");
                                addParams.Add("switchText", "View match in feed");
                            }
                            this.Reset(false);
                            await NavigationService.NavigateAsync("MatchAddedPage", addParams);
                        }
                        IsSaving = false;
                        return;
                    });
                }
                catch (Exception ex)
                {
                    // A failure in upload, save or message setup shows a generic retry message,
                    // reports the exception to App Center and re-enables saving. No photo already
                    // uploaded is removed here.
                    errorSvc.RaiseError("Sorry, please try that again");
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                    IsSaving = false;
                    return;
                }
            });
        }

        public bool CanGoBack
        {
            get
            {
                return _canGoBack;
            }
            set
            {
                SetProperty(ref _canGoBack, value);
            }
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // Only a fresh open reads the opener's parameters; returning from another page keeps
            // the earlier values.
            if (parameters.GetNavigationMode() == NavigationMode.New)
            {
                // Only the key's presence matters, so a canGoBack value of false still sets
                // CanGoBack to true.
                CanGoBack = parameters.ContainsKey("canGoBack");

                this.SelectedHomeClub = parameters.GetValue<ClubViewModel>("homeClub");
                fromAnalytics = parameters.ContainsKey("fromAnalytics");

                // The ground can be changed only when the page was not opened for the go-back
                // flow.
                GroundChangeEnabled = !CanGoBack;
                IsLeague = true;
            }

            // A back navigation carrying switchAction routes onward. switchToAnalytics goes back
            // one more page, and the other two values select the feed or profile tab.
            if (parameters.GetNavigationMode() == NavigationMode.Back && parameters.ContainsKey("switchAction"))
            {
                var pageName = parameters.GetValue<string>("switchAction");

                if (pageName == "switchToAnalytics")
                {
                    NavigationService.GoBackAsync();
                }
                if (pageName == "switchToFeed")
                {
                    NavigationService.SelectTabAsync("FeedPage", new NavigationParameters());
                }
                if (pageName == "switchToProfile")
                {
                    NavigationService.SelectTabAsync("ProfilePage", new NavigationParameters());
                }
            }


            // Cleared on every navigation, whether new or back.
            IsLoading = false;
            LogScreenView("Match - Add");
        }

        /// <summary>
        /// Always reports changes, so any base logic that checks IsDirty treats this form as
        /// modified.
        /// </summary>
        protected override bool IsDirty()
        {
            return true;
        }
    }
}
