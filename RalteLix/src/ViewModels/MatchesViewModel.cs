/*
 * Lists a user's matches, narrowed to one season or one ground when those keys are passed, and
 * keeps the list in step with edits and deletes made elsewhere. A fresh navigation reads the
 * filters, subscribes to MatchDeletedMessage and MatchUpdatedMessage, and starts LoadData. The
 * subscriptions are dropped only when the page is left by going back. LoadData queries off the UI
 * thread, then swaps in a new collection on the main thread and reapplies the chosen sort order.
 */
using RalteLix.Common.Models.Tx;
using RalteLix.Messages;
using RalteLix.Services.Interfaces;
using RalteLix.Utilities;
using RalteLix.ViewModels.Partials;
using Prism.Navigation;
using Prism.Services;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using TinyMessenger;
using Xamarin.Forms;

namespace RalteLix.ViewModels
{
    /// <summary>
    /// A user's matches: all of them, those at one ground, or those of one season. Each row opens
    /// its details.
    /// </summary>
    public class MatchesViewModel : BaseSortableItemsViewModel
    {
        private ObservableCollection<MatchViewModel> _items;
        /// <summary>
        /// Tokens of the two message subscriptions, kept so they can be removed when the page is
        /// popped. Entries are added only on a fresh navigation.
        /// </summary>
        private List<TinyMessageSubscriptionToken> _subscriptions = new List<TinyMessageSubscriptionToken>();

        public MatchesViewModel(
            IAnalyticsLoggingService analyticsLoggingService,
            IPageDialogService pageDlgSvc,
            INavigationService navigationService,
            IAuthenticationService authentication,
            IUserRegionService userRegions,
            IProfileService profiles,
            IAvatarService avatars,
            IClubDataService clubs,
            IVisitsService visits,
            ITinyMessengerHub messaging) : base(analyticsLoggingService, pageDlgSvc, navigationService, authentication, userRegions, profiles, avatars, clubs, visits, messaging)
        {
            // The default order until the user picks another; ApplySort overwrites it.
            SortOrder = "Newest first";
        }

        public int UserId { get; set; }
        public int? GroundId { get; set; }
        public int? SeasonStartYear { get; set; }
        public bool FilterByClub { get; set; }

        public ObservableCollection<MatchViewModel> Items
        {
            get => _items;
            set => SetProperty(ref _items, value);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            if (parameters.GetNavigationMode() == NavigationMode.New)
            {
                UserId = parameters.ContainsKey("userId") ? parameters.GetValue<int>("userId") : Authentication.CurrentUser.Id;
                // Null means no filter. If both keys are passed, the season filter wins, because
                // LoadData checks it first.
                GroundId = parameters.ContainsKey("groundId") ? parameters.GetValue<int>("groundId") : (int?)null;
                SeasonStartYear = parameters.ContainsKey("seasonStartYear") ? parameters.GetValue<int>("seasonStartYear") : (int?)null;
                // False unless the key is present and true; only the season query uses it.
                FilterByClub = parameters.ContainsKey("filterByClub") && parameters.GetValue<bool>("filterByClub");

                // Edits and deletes made from a match's details come back to this list.
                _subscriptions.Add(Messaging.Subscribe<MatchDeletedMessage>(m => Device.BeginInvokeOnMainThread(() =>
                {
                    // Items is null until the first load finishes, so a delete arriving earlier is
                    // ignored.
                    var deleted = Items?.FirstOrDefault(i => i.Id == m.Id);
                    if (deleted != null)
                    {
                        Items.Remove(deleted);
                        // Sorting is offered only while rows remain.
                        CanSort = Items.Count > 0;
                    }
                })));
                _subscriptions.Add(Messaging.Subscribe<MatchUpdatedMessage>(m => Device.BeginInvokeOnMainThread(() =>
                {
                    // The sender carries the edited values and is matched by Id. The list is then
                    // resorted because the date may have changed.
                    var updated = m.Sender as MatchViewModel;
                    Items?.FirstOrDefault(i => i.Id == updated.Id)?.ApplyChangesFrom(updated);
                    ApplySort(SortOrder);
                })));

                LoadData(false);
            }

            // The screen name follows the same precedence as the query: season, then ground, then
            // all matches.
            if (SeasonStartYear != null)
            {
                LogScreenView("Season - Matches");
            }
            else if (GroundId != null)
            {
                LogScreenView("Ground - Matches");
            }
            else
            {
                LogScreenView("Profile - Matches");
            }
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            if (parameters.GetNavigationMode() == NavigationMode.Back)
            {
                // Only a back navigation unsubscribes. Moving forward to a match's details keeps
                // listening, so changes made there reach this list.
                _subscriptions.ForEach(s => Messaging.Unsubscribe(s));
                _subscriptions.Clear();
            }
        }

        /// <summary>
        /// The query runs off the UI thread; the list is swapped in on the main thread.
        /// </summary>
        protected override void LoadData(bool refreshData)
        {
            IsLoading = true;

            Task.Run(async () =>
            {
                List<VisitInstance> matches;
                if (SeasonStartYear != null)
                {
                    matches = await Visits.MatchesBySeason(UserId, SeasonStartYear.Value, FilterByClub);
                }
                else if (GroundId != null)
                {
                    matches = await Visits.VisitsInstancesByGround(UserId, GroundId.Value);
                }
                else
                {
                    matches = await Visits.VisitsInstances(UserId);
                }

                // A null result becomes an empty list, giving no rows and leaving CanSort false.
                var items = (matches ?? new List<VisitInstance>()).Select(m => new MatchViewModel(m, NavigationService)).ToList();

                Device.BeginInvokeOnMainThread(() =>
                {
                    Items = new ObservableCollection<MatchViewModel>(items);
                    CanSort = items.Count > 0;
                    // The current order is reapplied, so the order the query returns does not
                    // matter.
                    ApplySort(SortOrder);
                    IsLoading = false;
                });
            });
        }

        protected override async Task ChangeSortClicked()
        {
            var result = await PgDlgService.DisplayActionSheetAsync("Sort by:", "Cancel", null, new[] { "Newest first", "Oldest first" });
            // Dismissing the sheet gives null or "Cancel", and both leave the order unchanged.
            if (!string.IsNullOrEmpty(result) && result != "Cancel")
            {
                ApplySort(result);
            }
        }

        private void ApplySort(string action)
        {
            if (Items == null)
            {
                return;
            }

            // Anything other than "Oldest first" sorts newest first. A new collection replaces
            // Items, so bindings see one property change rather than per-item moves.
            Items = action == "Oldest first"
                ? Items.OrderBy(m => m.Date).ToObservableCollection()
                : Items.OrderByDescending(m => m.Date).ToObservableCollection();
            SortOrder = action;
        }
    }
}
