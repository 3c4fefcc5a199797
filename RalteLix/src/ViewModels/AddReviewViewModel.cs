/*
 * Collects a rating, title, text and photos for a ground and saves them as a new review. On a
 * fresh open, OnNavigatedTo reads the ground id and name, plus an optional starting rating.
 * SaveChanges checks CanSave, then on a worker thread uploads the photos through the reviews
 * service and stores the review. Finally, on the UI thread, it announces the change and navigates
 * back with refresh flags.
 */
using RalteLix.Common.Communication;
using RalteLix.Common.Models.Tx;
using RalteLix.Messages;
using RalteLix.Services.Interfaces;
using RalteLix.ViewModels.Partials;
using Prism.Common;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using TinyMessenger;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace RalteLix.ViewModels
{
    public class AddReviewViewModel : BaseEditableReviewViewModel
    {
        private IErrorService errorSvc;
        private IReviewsService _reviewsService;
        /// <summary>
        /// Rating passed in by the opener; it stays 0 when absent, which leaves Rating unchanged.
        /// </summary>
        double InitialRating;

        public AddReviewViewModel(
            IAnalyticsLoggingService analyticsLoggingService,
            INavigationService navigationService,
            IErrorService notifications,
            IAuthenticationService authentication,
            IReviewsService reviewsService,
            IUserRegionService userRegions,
            IProfileService profiles,
            IAvatarService avatars,
            IClubDataService clubs,
            IVisitsService visits,
            ITinyMessengerHub messaging,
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
                  messaging)
        {
            errorSvc = errorService;
            SaveClickedCommand = new AsyncCommand(SaveChanges);
            _reviewsService = reviewsService;

            // The Add placeholder is the only entry in the photo list until photos are picked.
            Photos = new ObservableCollection<PhotoPlaceholderViewModel>()
            {
                new PhotoPlaceholderViewModel
                {
                    Type = PhotoPlaceholderType.Add
                }
            };
        }

        private async Task SaveChanges()
        {
            // CanSave is recomputed before it is checked. When it is false, nothing is uploaded
            // and IsSaving is never set.
            UpdateCanSave();
            if (!CanSave)
            {
                return;
            }

            IsSaving = true;

            await Task.Run(async () =>
            {
                try
                {
                    var newPhotos = new List<Photo>();

                    // Each photo holding raw data is uploaded in turn and recorded against the
                    // current ground and user.
                    foreach (var p in Photos)
                    {
                        if (p.RawImageData != null)
                        {
                            var addedPhoto = await _reviewsService.UploadImage(p.RawImageData);
                            newPhotos.Add(new Photo
                            {
                                GroundId = GroundId,
                                Uri = addedPhoto.Uri,
                                IsLandscape = addedPhoto.IsLandscape,
                                CreatedById = Authentication.CurrentUser.Id,
                                CreatedUtc = DateTime.UtcNow
                            });
                        }
                    }

                    // Archived starts false and the creation time is in UTC; the photos are the
                    // uploads made above.
                    var review = new Review
                    {
                        Rating = Rating,
                        Archived = false,
                        Title = Title,
                        Content = Content,
                        CreatedById = Authentication.CurrentUser.Id,
                        CreatedUtc = DateTime.UtcNow,
                        GroundId = GroundId,
                        Photos = newPhotos
                    };

                    await _reviewsService.AddReview(review);

                    // Publishing and navigation run on the UI thread because this block executes
                    // under Task.Run.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // The message carries the ground and user whose reviews changed.
                        Messaging.PublishAsync(
                            new ReviewsChangedMessage
                            {
                                GroundId = GroundId,
                                UserId = this.Authentication.CurrentUser.Id
                            }
                        );

                        var parametersAdd = new NavigationParameters();
                        parametersAdd.Add("refresh", true);
                        parametersAdd.Add("showReviewAdded", true);
                        // The previous page receives refresh and showReviewAdded flags.
                        await NavigationService.GoBackAsync(parametersAdd);

                        IsSaving = false;
                        return;
                    });
                }
                catch (Exception ex)
                {
                    // Any failure shows a generic retry message, reports the exception to App
                    // Center and re-enables saving.
                    errorSvc.RaiseError("Sorry, please try that again");
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                    IsSaving = false;
                    return;
                }
            });
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            if (parameters.GetNavigationMode() == NavigationMode.New)
            {
                // groundId is required on a fresh open: a missing key or a value whose string form
                // is not an integer throws here.
                GroundId = int.Parse(parameters["groundId"].ToString());
                GroundName = parameters.GetValue<string>("groundName");
                // TryGetValue leaves 0 when rating is absent. Only a positive value overrides
                // Rating, so 4 sets Rating to 4 while 0 keeps the existing value.
                parameters.TryGetValue("rating", out InitialRating);
                if (InitialRating > 0)
                {
                    Rating = InitialRating;
                }
            }

            LogScreenView("Review - Add");
        }
    }
}
