/*
 * Loads the photo gallery of a match, a review or a ground, chosen by which key the navigation
 * passes, and arranges the photos into rows of layouts by their orientation. The source and page
 * title are picked on a new navigation, the fetch runs on a background task, and the arranged rows
 * are published on the main thread. Screen-view logging happens in OnAppearing with whatever title
 * is set at that time, which is "Photos" until a source has been picked.
 */
using RalteLix.Common.Models.Tx;
using RalteLix.Services.Interfaces;
using RalteLix.ViewModels.Partials;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TinyMessenger;
using Xamarin.Forms;

namespace RalteLix.ViewModels
{
    /// <summary>
    /// The photos of a match, a review or a ground, laid out in rows by their shape. A photo's tap
    /// opens it on its own.
    /// </summary>
    public class ImagesViewModel : PrismBaseViewModel
    {
        private readonly IReviewsService _reviews;
        private List<MultiImageLayout> _photoSets;

        public ImagesViewModel(
            IAnalyticsLoggingService analyticsLoggingService,
            INavigationService navigationService,
            IAuthenticationService authentication,
            IUserRegionService userRegions,
            IProfileService profiles,
            IAvatarService avatars,
            IClubDataService clubs,
            IVisitsService visits,
            ITinyMessengerHub messaging,
            IReviewsService reviews) : base(navigationService, analyticsLoggingService, authentication, userRegions, profiles, avatars, clubs, visits, messaging)
        {
            _reviews = reviews;
            Title = "Photos";
        }

        public List<MultiImageLayout> PhotoSets
        {
            get => _photoSets;
            set => SetProperty(ref _photoSets, value);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            if (parameters.GetNavigationMode() != NavigationMode.New)
            {
                return;
            }

            // Kept as a delegate so the chosen service call only runs inside the background task
            // below.
            Func<Task<IEnumerable<Photo>>> gallery;
            // Keys are checked in order: matchId wins over reviewId, and with neither present the
            // groundId is used.
            if (parameters.ContainsKey("matchId"))
            {
                Title = "Match photos";
                gallery = () => Visits.GalleryForMatch(parameters.GetValue<Guid>("matchId"));
            }
            else if (parameters.ContainsKey("reviewId"))
            {
                Title = "Review photos";
                gallery = () => _reviews.GalleryForReview(parameters.GetValue<Guid>("reviewId"));
            }
            else
            {
                Title = "Ground photos";
                gallery = () => Clubs.GalleryForGround(parameters.GetValue<int>("groundId"));
            }

            IsLoading = true;
            Task.Run(async () =>
            {
                // A null gallery becomes an empty list, which arranges into no rows.
                var photos = (await gallery() ?? Enumerable.Empty<Photo>())
                    .Select(p => new PhotoViewModel(p, Authentication, Avatars, NavigationService))
                    .ToList();
                Device.BeginInvokeOnMainThread(() =>
                {
                    PhotoSets = Arrange(photos);
                    IsLoading = false;
                });
            });
        }

        public void OnAppearing()
        {
            LogScreenView(Title);
        }

        /// <summary>
        /// A landscape photo takes a full row; two portraits share one; a portrait followed by two
        /// landscapes makes a row of three, its portrait on the left and right in turn; a portrait
        /// left over has a row of its own.
        /// </summary>
        private static List<MultiImageLayout> Arrange(List<PhotoViewModel> photos)
        {
            var sets = new List<MultiImageLayout>();
            // Flips after each three-photo row, so successive rows of that kind put the portrait
            // on opposite sides.
            var portraitOnLeft = true;
            var i = 0;
            // Example: landscape, portrait, portrait, portrait, landscape, landscape, portrait.
            // This gives a full-width row, a pair of portraits, a three-photo row with the
            // portrait on the left, then a lone portrait: four rows in all.
            while (i < photos.Count)
            {
                var photo = photos[i];
                var next = i + 1 < photos.Count ? photos[i + 1] : null;
                var afterNext = i + 2 < photos.Count ? photos[i + 2] : null;
                if (photo.IsLandscape)
                {
                    sets.Add(new FullWidthHorizontal { Horizontal = photo });
                    i += 1;
                }
                else if (next != null && !next.IsLandscape)
                {
                    sets.Add(new DoubleVertical { LeftVertical = photo, RightVertical = next });
                    i += 2;
                }
                else if (next != null && afterNext != null && afterNext.IsLandscape)
                {
                    // Reached only when next is a landscape, since a portrait followed by a
                    // portrait was handled above.
                    sets.Add(portraitOnLeft
                        ? new LeftHandSingleVertical { LeftVertical = photo, RightTopHorizontal = next, RightBottomHorizontal = afterNext }
                        : (MultiImageLayout)new LeftHandDoubleHorizontal { RightVertical = photo, LeftTopHorizontal = next, LeftBottomHorizontal = afterNext });
                    portraitOnLeft = !portraitOnLeft;
                    i += 3;
                }
                else
                {
                    // Covers a last portrait, and a portrait followed by a landscape and then a
                    // portrait or nothing; that landscape then gets its own row on the next pass.
                    sets.Add(new SingleVertical { LeftVertical = photo });
                    i += 1;
                }
            }

            return sets;
        }
    }
}
