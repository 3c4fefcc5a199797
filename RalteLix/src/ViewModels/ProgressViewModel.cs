/*
 * Loads a user's achievement summaries once per fresh navigation, wraps each in an
 * AchievementSummaryViewModel and publishes them as Items in the chosen order. The fetch runs on a
 * worker thread, and its results are applied on the main thread. A later sort choice only reorders
 * the list already held and does not fetch again. SortOrder, held by the base class, is shared by
 * the load and the sort, so a reload keeps the user's last choice.
 */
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
    /// A user's progress towards every achievement, sortable by completion or by name.
    /// </summary>
    public class ProgressViewModel : BaseSortableItemsViewModel
    {
        /// <summary>
        /// Each constant is both a SortOrder value and the text of an action-sheet button, so the
        /// button string that comes back is compared against them directly.
        /// </summary>
        private const string ByProgress = "Most complete";
        private const string ByName = "Name";
        private readonly IAchievementsService _achievements;
        private List<AchievementSummaryViewModel> _items;

        public ProgressViewModel(IAchievementsService achievements, IAnalyticsLoggingService analyticsLoggingService, IPageDialogService pageDialogService, INavigationService navigationService, IAuthenticationService authentication, IUserRegionService userRegions, IProfileService profiles, IAvatarService avatars, IClubDataService clubs, IVisitsService visits, ITinyMessengerHub messaging)
            : base(analyticsLoggingService, pageDialogService, navigationService, authentication, userRegions, profiles, avatars, clubs, visits, messaging)
        {
            _achievements = achievements;
            // Progress order is the starting order until the user picks another one.
            SortOrder = ByProgress;
        }

        public int UserId { get; set; }

        public List<AchievementSummaryViewModel> Items
        {
            get => _items;
            set => SetProperty(ref _items, value);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // Only a new navigation loads, so coming back from a page pushed on top keeps the list
            // as it was.
            if (parameters.GetNavigationMode() == NavigationMode.New)
            {
                // Without a userId parameter, the page shows the signed-in user's own
                // achievements.
                UserId = parameters.ContainsKey("userId") ? parameters.GetValue<int>("userId") : Authentication.CurrentUser.Id;
                LoadData(false);
                LogScreenView("Progress");
            }
        }

        protected override void LoadData(bool refreshData)
        {
            IsLoading = true;
            // LoadData returns at once, and IsLoading stays true until the callback below or the
            // catch clears it.
            Task.Run(async () =>
            {
                try
                {
                    var items = (await _achievements.AchievementsSummary(UserId))
                        .Select(a => new AchievementSummaryViewModel(a, NavigationService, UserId)).ToList();

                    // Bound properties are set on the main thread because this code runs inside
                    // Task.Run.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Items = Sorted(items, SortOrder);
                        // Sorting is offered only when there are two or more items, since zero or
                        // one item has no order to change.
                        CanSort = items.Count > 1;
                        IsLoading = false;
                    });
                }
                catch (Exception ex)
                {
                    // On failure the error is reported and Items keeps its previous value.
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                    Device.BeginInvokeOnMainThread(() => IsLoading = false);
                }
            });
        }

        protected override async Task ChangeSortClicked()
        {
            var result = await PgDlgService.DisplayActionSheetAsync("Sort by:", "Cancel", "", new[] { ByProgress, ByName });
            // Cancel, or any other returned value, leaves both the order and the list unchanged.
            if (result == ByProgress || result == ByName)
            {
                SortOrder = result;
                Items = Sorted(Items, result);
            }
        }

        /// <summary>Most complete first compares the share achieved, e.g. 3 of 4 before 1 of 3.</summary>
        private static List<AchievementSummaryViewModel> Sorted(IEnumerable<AchievementSummaryViewModel> items, string order) =>
            (order == ByName
                ? items.OrderBy(i => i.Name)
                : items.OrderByDescending(i => i.Max == 0 ? 0 : (double)i.Current / i.Max).ThenBy(i => i.Name)).ToList();
    }
}
