/*
 * Shows the match-ground visits on a user's profile as a list sorted by ground name or club name.
 * A new navigation picks the user, either the one passed in or the signed-in user, and loads that
 * profile on a background task. Its visits are mapped into row view models, then sorted and
 * published on the main thread. Subclasses can override which visits are taken and the screen name
 * logged, while reusing the loading and sorting.
 */
using RalteLix.Common.Models.Tx;
using RalteLix.Services.Interfaces;
using RalteLix.ViewModels.Partials;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TinyMessenger;
using Xamarin.Forms;

namespace RalteLix.ViewModels
{
    /// <summary>
    /// The grounds a user has visited for a match, from their profile, sortable by ground or club.
    /// </summary>
    public class GroundsViewModel : BaseSortableItemsViewModel
    {
        private const string ByGround = "Ground name";
        private const string ByClub = "Club name";
        private List<VisitViewModel> _items;

        public GroundsViewModel(IAnalyticsLoggingService analyticsLoggingService, IPageDialogService pageDialogService, INavigationService navigationService, IAuthenticationService authentication, IUserRegionService userRegions, IProfileService profiles, IAvatarService avatars, IClubDataService clubs, IVisitsService visits, ITinyMessengerHub messaging)
            : base(analyticsLoggingService, pageDialogService, navigationService, authentication, userRegions, profiles, avatars, clubs, visits, messaging)
        {
            // Lists start sorted by ground name until the user picks otherwise.
            SortOrder = ByGround;
        }

        public int UserId { get; set; }

        public List<VisitViewModel> Items
        {
            get => _items;
            set => SetProperty(ref _items, value);
        }

        /// <summary>The profile's visits this list shows.</summary>
        protected virtual IEnumerable<VisitSummary> VisitsOf(Common.Models.Tx.Profile profile) => profile.MatchVisits;

        protected virtual string ScreenName => "Grounds";

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            if (parameters.GetNavigationMode() == NavigationMode.New)
            {
                // Without a userId parameter the signed-in user's own grounds are shown.
                UserId = parameters.ContainsKey("userId") ? parameters.GetValue<int>("userId") : Authentication.CurrentUser.Id;
                LoadData(false);
                LogScreenView(ScreenName);
            }
        }

        protected override void LoadData(bool refreshData)
        {
            IsLoading = true;
            Task.Run(async () =>
            {
                try
                {
                    var profile = await Profiles.UserProfileAsync(UserId);
                    // A profile with no visit list gives an empty list rather than failing, and an
                    // empty or null badge address becomes a null Uri.
                    var items = (VisitsOf(profile) ?? Enumerable.Empty<VisitSummary>()).Select(v => new VisitViewModel(NavigationService)
                    {
                        GroundId = v.GroundId,
                        ClubId = v.ClubId,
                        GroundName = v.GroundName,
                        GroundIsActive = v.GroundIsActive,
                        ClubName = v.ClubName,
                        BadgeUri = string.IsNullOrEmpty(v.BadgeUri) ? null : new Uri(v.BadgeUri),
                        League = v.CompetitionName
                    }).ToList();

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Items = Sorted(items, SortOrder);
                        // Sorting is offered only when there are at least two rows to order.
                        CanSort = items.Count > 1;
                        IsLoading = false;
                    });
                }
                catch (Exception ex)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                    Device.BeginInvokeOnMainThread(() => IsLoading = false);
                }
            });
        }

        protected override async Task ChangeSortClicked()
        {
            var result = await PgDlgService.DisplayActionSheetAsync("Sort by:", "Cancel", "", new[] { ByGround, ByClub });
            // Cancel, or any other answer from the sheet, leaves the order and the list untouched.
            if (result == ByGround || result == ByClub)
            {
                SortOrder = result;
                Items = Sorted(Items, result);
            }
        }

        /// <summary>
        /// Any order other than ByClub sorts by ground name. Both sort ascending and return a new
        /// list, so assigning the result to Items raises a change.
        /// </summary>
        private static List<VisitViewModel> Sorted(IEnumerable<VisitViewModel> items, string order) =>
            (order == ByClub ? items.OrderBy(i => i.ClubName) : items.OrderBy(i => i.GroundName)).ToList();
    }
}
