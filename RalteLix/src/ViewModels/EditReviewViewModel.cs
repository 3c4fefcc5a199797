/*
 * Edits an existing review, loaded by the id passed in navigation. LoadData fills each editable
 * field together with a matching Original copy, and builds the photo list with an Add tile first.
 * SaveChanges uploads newly picked images and keeps the photos already on the review. It then
 * sends a rebuilt Review, announces the change and navigates back. Errors in loading close the
 * page, while errors in saving show a retry message and keep the page open.
 */
using RalteLix.Common.Communication;
using RalteLix.Common.Models.Tx;
using RalteLix.Messages;
using RalteLix.Services.Interfaces;
using RalteLix.Utilities;
using RalteLix.ViewModels.Partials;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using TinyMessenger;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using Microsoft.AppCenter.Crashes;

namespace RalteLix.ViewModels
{
    public class EditReviewViewModel : BaseEditableReviewViewModel
    {
        private IErrorService errorSvc;
        private IReviewsService _reviewsService;

        public EditReviewViewModel(IAnalyticsLoggingService analyticsLoggingService,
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
                                  IErrorService errorService) : base(analyticsLoggingService, navigationService, notifications, authentication, userRegions, profiles, avatars, clubs, visits, messaging)
        {
            errorSvc = errorService;
            SaveClickedCommand = new AsyncCommand(SaveChanges);
            _reviewsService = reviewsService;
            // Starts with only the Add tile so that the photo list has something to show before a
            // review is loaded, or if none is.
            Photos = new ObservableCollection<PhotoPlaceholderViewModel> {
                    new PhotoPlaceholderViewModel
                    {
                        Type = PhotoPlaceholderType.Add
                    }
            };
        }


        async Task SaveChanges()
        {
            // CanSave is refreshed first so that the check reflects the current edits, and nothing
            // happens when saving is not allowed.
            UpdateCanSave();
            if (!CanSave)
                return;
            IsSaving = true;

            await Task.Run(async () =>
            {
                try
                {
                    var editedPhotos = new List<Photo>();
                    // An entry with RawImageData is a new pick and is uploaded, one at a time,
                    // then recorded against the review's ground. Otherwise its OriginalPhoto is
                    // kept. Entries with neither, such as the Add tile built here with only Type
                    // set, contribute nothing, so photos removed from the list are left out.
                    foreach (var photo in Photos)
                    {
                        if (photo.RawImageData != null)
                        {
                            var uploadedImage = await _reviewsService.UploadImage(photo.RawImageData);
                            editedPhotos.Add(new Photo
                            {
                                GroundId = Review.GroundId,
                                Uri = uploadedImage.Uri,
                                IsLandscape = uploadedImage.IsLandscape,
                                CreatedById = Authentication.CurrentUser.Id,
                                CreatedUtc = DateTime.UtcNow
                            });
                        }
                        else if (photo.OriginalPhoto != null)
                        {
                            editedPhotos.Add(photo.OriginalPhoto);
                        }
                    }

                    // Id, ground and creation time come from the loaded Review; CreatedById is the
                    // current user and Archived is set to false.
                    var updatedReview = new Review
                    {
                        Rating = Rating,
                        Archived = false,
                        Title = Title,
                        Content = Content,
                        CreatedById = Authentication.CurrentUser.Id,
                        CreatedUtc = Review.CreatedUtc,
                        GroundId = Review.GroundId,
                        Id = Review.Id,
                        Photos = editedPhotos
                    };
                    await _reviewsService.UpdateReview(updatedReview);


                    // Publishing ReviewsChangedMessage with the ground and author lets subscribers
                    // refresh their reviews, and IsSaving is cleared only after navigating back.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        Messaging.PublishAsync(new ReviewsChangedMessage
                        {
                            GroundId = Review.GroundId,
                            UserId = Review.CreatedById
                        });
                        await NavigationService.GoBackAsync();
                        IsSaving = false;
                    });
                }
                catch (Exception e)
                {
                    // A failure in any upload or in the update records the exception and
                    // re-enables saving without leaving the page.
                    errorSvc.RaiseError("Sorry, please try that again");
                    Crashes.TrackError(e);
                    IsSaving = false;
                }
            });
        }

        public Guid ReviewId { get; set; }
        public Review Review { get; set; }

        /// <summary>
        /// The fetch runs off the UI thread while the fields are set on the main thread. Each
        /// loaded value is stored both as the editable field and as its Original copy.
        /// </summary>
        private async Task LoadData()
        {
            IsLoading = true;
            await Task.Run(async () =>
            {
                try
                {
                    Review = await _reviewsService.Review(ReviewId);

                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            Rating = Review.Rating;
                            OriginalRating = Review.Rating;
                            Title = Review.Title;
                            OriginalTitle = Review.Title;
                            Content = Review.Content;
                            OriginalContent = Review.Content;
                            GroundName = Review.Ground?.Name;
                            // A review whose Photos is null yields an empty collection, so the
                            // count and insert below still work.
                            this.Photos = Review.Photos?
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
                            // Counted before the Add tile is inserted, so a review with 3 photos
                            // gives 3 while Photos then holds 4 entries.
                            OriginalImageCount = Photos.Count();
                            Photos.Insert(0, new PhotoPlaceholderViewModel
                            {
                                Type = PhotoPlaceholderType.Add
                            });
                            UpdateCanSave();
                            IsLoading = false;
                        }
                        catch (Exception e)
                        {
                            Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
                            await NavigationService.GoBackAsync();
                        }

                    });
                }
                catch (Exception e)
                {
                    // A failed fetch is recorded and the page closes, with the navigation
                    // marshalled to the main thread because this code runs on a background thread.
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
                    Device.BeginInvokeOnMainThread(async () => await NavigationService.GoBackAsync());
                }



            });

        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // Loads only on a New navigation that carries reviewId. LoadData is not awaited, so
            // the screen view is logged while loading continues.
            if (parameters.GetNavigationMode() == NavigationMode.New && parameters.ContainsKey("reviewId"))
            {
                ReviewId = parameters.GetValue<Guid>("reviewId");
                LoadData();
            }
            LogScreenView("Review - Edit");
        }
    }
}
