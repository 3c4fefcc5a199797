/*
 * Drives the activity feed tab: one TaskLoaderNotifier loads the first page of 20 feed items, and
 * a second one loads whether notifications are waiting. Loading starts on the first navigation or
 * tab activation. It is skipped while a load is running or after one has succeeded, and forced
 * again once a MatchAddedMessage has set ShouldRefresh. LoadMore appends further pages of 20, and
 * returning from other pages patches items in place (comment counts, a new status update at the
 * top) instead of reloading. Messenger subscriptions made in the constructor trigger reloads and
 * open the options overlay for an item; they are released when the page is popped.
 */
using RalteLix.Common.Models.Tx;
using RalteLix.Messages;
using RalteLix.Services.Interfaces;
using RalteLix.Utilities;
using RalteLix.ViewModels.Partials;
using Prism;
using Prism.Navigation;
using Prism.Navigation.TabbedPages;
using Prism.Services;
using Sharpnado.TaskLoaderView;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using TinyMessenger;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace RalteLix.ViewModels
{
    public class FeedViewModel : PrismBaseViewModel, IHasCollectionViewModel, IActiveAware
    {
        IFeedService FeedSvc;
        TinyMessageSubscriptionToken _feedItemOptionsSubscriptionToken;
        private IPageDialogService _dlgService;
        private bool _isLoadingMore;
        private bool _hasNotifications;
        private bool _hasItems;
        private bool _isRefreshing;
        private TinyMessageSubscriptionToken _followsChangedSubscriptionToken;
        private TinyMessageSubscriptionToken _matchAddedSubscriptionToken;
        private IHasCollectionView _view;
        /// <summary>
        /// Starts true, so the post-update control is visible until the user scrolls down.
        /// </summary>
        bool _showPostUpdate = true;

        public FeedViewModel(IAnalyticsLoggingService statsLogging, IFeedService feed, INavigationService navigationService, IAuthenticationService authentication, IUserRegionService userRegions, IProfileService profiles, IAvatarService avatars, IClubDataService clubs, IVisitsService visits, ITinyMessengerHub messaging, IPageDialogService dialogService) : base(navigationService, statsLogging, authentication, userRegions, profiles, avatars, clubs, visits, messaging)
        {
            FeedSvc = feed;
            _dlgService = dialogService;

            LoadMoreCommand = new AsyncCommand(LoadMore);
            SwitchToGroundsCommand = new AsyncCommand(SwitchToGrounds);
            AddFriendsCommand = new AsyncCommand(SwitchToAddFriends);
            ViewNotificationsClickedCommand = new AsyncCommand(ViewNotifications);
            AddStatusUpdateCommand = new AsyncCommand(SwitchToAddStatusUpdate);
            DeleteSelectedFeedItemCommand = new AsyncCommand(DeleteStatusUpdateClicked);

            // A change in who the user follows reloads the feed only when no load is running and
            // none has succeeded yet; otherwise the loaded feed is kept.
            _followsChangedSubscriptionToken = Messaging.Subscribe<FollowsChangedMessage>(m => {
                if (!Loader.IsRunningOrSuccessfullyCompleted)
                {
                    Loader.Load((isRefreshing) => LoadFeedData(false));
                }
            });
            // The sender is cast with as, so a sender of any other type reaches ShowOptions as
            // null.
            _feedItemOptionsSubscriptionToken = Messaging.Subscribe<FeedItemOptionsMessage>(m => {
                ShowOptions(m.Sender as FeedItemViewModel);
            });
            // A new match only flags the feed; the reload happens in OnActivate the next time the
            // tab becomes active.
            _matchAddedSubscriptionToken = Messaging.Subscribe<MatchAddedMessage>(m =>
            {
                ShouldRefresh = true;
            });

            // Refreshes run through the loader pass isRefreshing on as forceRefresh, whereas the
            // explicit Load calls elsewhere always pass false.
            Loader = new TaskLoaderNotifier<ObservableCollection<FeedItemViewModel>>((isRefreshing) => LoadFeedData(isRefreshing)) { ShowLoader = true };
            NotificationsLoader = new TaskLoaderNotifier<bool>(false) { ShowLoader = true };
        }
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            // The three subscriptions are released only when leaving is a Back navigation; moving
            // forward to other pages keeps them active.
            if(parameters.GetNavigationMode() == NavigationMode.Back)
            {
                Messaging.Unsubscribe(_followsChangedSubscriptionToken);
                Messaging.Unsubscribe(_feedItemOptionsSubscriptionToken);
                Messaging.Unsubscribe(_matchAddedSubscriptionToken);
            }
        }

        private async Task DeleteStatusUpdateClicked()
        {
            var answer = await _dlgService.DisplayAlertAsync("Delete status update","Are you sure you want to delete this update?","Delete","Cancel");
            // The overlay closes whatever the answer, so Cancel also dismisses it.
            OptionsVisible = false;
            if (answer)
            {
                await DeleteFeedItem();
            }
        }
        /// <summary>
        /// The item whose options overlay is open, set by ShowOptions from a
        /// FeedItemOptionsMessage; DeleteFeedItem acts on it.
        /// </summary>
        FeedItemViewModel _focusedFeedItem;
        public async Task DeleteFeedItem()
        {
            // The item is removed from the visible list before the server delete, so the UI
            // updates at once; a failure in the service call surfaces through the awaited task and
            // does not put the item back.
            Loader.Result.Remove(_focusedFeedItem);

            await Task.Run(async () => {
                await FeedSvc.DeleteStatusUpdate(_focusedFeedItem.TargetEntityId);
            });
        }

        private void ShowOptions(FeedItemViewModel feedItemViewModel)
        {
            _focusedFeedItem = feedItemViewModel;
            OptionsVisible = true;
        }

        bool _optionsVisible;

        private async Task ViewNotifications()
        {
            // Cleared before navigating, so the badge is gone when the user returns;
            // LoadNotifications sets it again on the next notifications load.
            HasNotifications = false;
            await NavigationService.NavigateAsync("NotificationsPage");
        }
        private async Task SwitchToAddFriends()
        {
            await NavigationService.NavigateAsync("AddFriendsPage");
        }
        private async Task SwitchToAddStatusUpdate()
        {
            await NavigationService.NavigateAsync("StatusUpdatePage");
        }
        private async Task SwitchToGrounds()
        {
            await NavigationService.SelectTabAsync("AddGroundsPage");
        }

        public bool IsLoadingMore
        {
            get => _isLoadingMore;
            set => SetProperty(ref _isLoadingMore, value);
        }
        public bool HasNotifications
        {
            get => _hasNotifications;
            set => SetProperty(ref _hasNotifications, value);
        }
        public bool HasItems
        {
            get => _hasItems;
            set => SetProperty(ref _hasItems, value);
        }

        private async Task LoadMore()
        {
            try
            {
                // Paging starts only once the first page was full: with fewer than 20 items there
                // is nothing more to fetch. The flag stops requests from overlapping. Example:
                // with 20 items loaded the request asks for offset 20, count 20; with 40 loaded,
                // offset 40.
                if (!IsLoadingMore && (Loader.Result?.Count ?? 0) >= 20)
                {
                    IsLoadingMore = true;

                    await Task.Run(async () =>
                    {
                        // The first argument is the flag that LoadFeedData passes as forceRefresh;
                        // here it is always true.
                        var items = await FeedSvc.UserFeed(true, Loader.Result?.Count ?? 0, 20);


                        // Changes to Loader.Result and IsLoadingMore raise UI notifications, so
                        // they are made on the main thread. A null result appends nothing but
                        // still clears the flag.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            foreach (var vm in items?.Select(i => new FeedItemViewModel(Authentication, FeedSvc, Avatars, NavigationService, Messaging, i)).ToList() ?? new List<FeedItemViewModel>())
                            {
                                Loader.Result.Add(vm);
                            }
                            IsLoadingMore = false;
                        });
                    });
                }
            }
            catch (Exception)
            {
                // Exceptions from the service call propagate through the awaited Task.Run and land
                // here, so a failure still lets paging run again.
                IsLoadingMore = false;
            }

        }
        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => SetProperty(ref _isRefreshing, value);
        }


        public ICommand LoadMoreCommand { get; }
        public ICommand AddFriendsCommand { get; }
        public ICommand SwitchToGroundsCommand { get; }
        public ICommand AddStatusUpdateCommand { get; }
        public ICommand DeleteSelectedFeedItemCommand { get; }

        public TaskLoaderNotifier<ObservableCollection<FeedItemViewModel>> Loader { get; }
        public TaskLoaderNotifier<bool> NotificationsLoader { get; }

        public ICommand ViewNotificationsClickedCommand { get; }

		public IHasCollectionView View
		{
			get => _view;
            set
            {
                // The handler is detached from the old collection view first. Replacing the view
                // therefore neither leaves a handler on the old one nor attaches it twice.
                if (_view != null && _view.CollectionView != null)
                {
                    _view.CollectionView.Scrolled -= CollectionView_Scrolled;
                }

                _view = value;
                if (_view != null && _view.CollectionView != null)
                {
                    _view.CollectionView.Scrolled += CollectionView_Scrolled;
                }
            }
		}

        private void CollectionView_Scrolled(object sender, ItemsViewScrolledEventArgs e)
        {
            // A positive vertical delta means the list moved down, which hides the post-update
            // control; any upward or zero movement shows it again.
            if (e.VerticalDelta > 0)
            {
                ShowPostUpdate = false;
            }
            else
            {

                ShowPostUpdate = true;
            }
        }

        public bool ShowPostUpdate
        {
            get => _showPostUpdate;
            set => SetProperty(ref _showPostUpdate, value);
        }



        #region IActiveAware Implementation

        public event EventHandler IsActiveChanged;
        public bool IsActive
        {
            get { return _IsActive; }
            // Runs OnActivate or OnDeactivate on every assignment, even when the value does not
            // change.
            set
            {
                _IsActive = value;

                if (value)
                    OnActivate();
                else
                    OnDeactivate();
            }
        }

        private void OnDeactivate()
        {

        }

        private void OnActivate()
        {

            // ShouldRefresh is cleared before loading, so any number of MatchAddedMessages before
            // an activation cause one reload.
            if (ShouldRefresh || !Loader.IsRunningOrSuccessfullyCompleted)
            {
                ShouldRefresh = false;
                Loader.Load((isRefreshing) => LoadFeedData(false));
            }

            // The notifications check is skipped while it runs or after it has succeeded; a failed
            // or unstarted check runs again on activation.
            if (!NotificationsLoader.IsRunningOrSuccessfullyCompleted)
            {
                NotificationsLoader.Load((isRefreshing) => LoadNotifications());
            }
            LogScreenView("Feed");
        }

        bool _IsActive;
        public bool ShouldRefresh { get; set; }

        #endregion

        private async Task<ObservableCollection<FeedItemViewModel>> LoadFeedData(bool forceRefresh)
        {
            // Always the first page: offset 0, 20 items. A null service result becomes an empty
            // list, so the loader completes with an empty collection and never null.
            var results = (await FeedSvc.UserFeed(forceRefresh, 0, 20))?.Select(i => new FeedItemViewModel(Authentication, FeedSvc, Avatars, NavigationService, Messaging, i)) ?? new List<FeedItemViewModel>();

            return new ObservableCollection<FeedItemViewModel>(results);
        }
        private async Task<bool> LoadNotifications()
        {
            // Stores the flag on HasNotifications for the badge and returns the same value as the
            // loader's result.
            return HasNotifications = await FeedSvc.HasNotifications();
        }

        #region PrismBaseViewModel
        /// <summary>
        /// OptionsVisible is a flag that determines whether or not to show an overlay for options on the screen.
        /// </summary>
        public bool OptionsVisible
        {
            get => _optionsVisible;
            set => SetProperty(ref _optionsVisible, value);
        }     

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                // Returning from another page patches the loaded list instead of reloading. Null
                // parameters or any other navigation mode fall through to the initial-load branch.
                if (parameters != null && parameters.GetNavigationMode() == NavigationMode.Back)
                {

                    if (parameters.ContainsKey("commentChangeCount") && parameters.ContainsKey("targetEntityId"))
                    {
                        var targetEntityId = Guid.Parse(parameters[("targetEntityId")].ToString());
                        // The count is a delta and can be negative: 5 comments with a change of -2
                        // gives 3.
                        var commentChangeCount = int.Parse(parameters["commentChangeCount"].ToString());
                        var feedItem = Loader.Result.Where(i => i.TargetEntityId == targetEntityId).FirstOrDefault();

                        if (feedItem != null)
                        {
                            feedItem.TotalComments += commentChangeCount;
                        }

                    }
                    else if (parameters.ContainsKey("statusUpdate"))
                    {
                        // A status update passed back from another page becomes a StatusUpdate
                        // feed item from the current user. It is prepended and scrolled into view
                        // without another fetch.
                        var statusUpdate = parameters["statusUpdate"] as StatusUpdate;
                        var feedItem = new FeedItemViewModel(Authentication, FeedSvc, Avatars, NavigationService, Messaging,
                            new EnhancedFeedItem
                            {
                                ActivityDate = statusUpdate.Date,
                                ActivityId = statusUpdate.ActivityId,
                                Content = statusUpdate.Content,
                                SourceUser = Authentication.CurrentUser,
                                TargetEntityId = statusUpdate.Id,
                                Verb = "StatusUpdate"
                            }
                            );
                        Loader.Result.Insert(0, feedItem);
                        View.CollectionView.ScrollTo(0);
                    }

                }
                else
                {
                    if (!Loader.IsRunningOrSuccessfullyCompleted)
                    {
                        Loader.Load((isRefreshing) => LoadFeedData(false));
                    }
                    
                    if (!NotificationsLoader.IsRunningOrSuccessfullyCompleted)
                    {
                        NotificationsLoader.Load((isRefreshing) => LoadNotifications());
                    }
                }
            }
            catch (Exception) { }
            // Any exception above, such as an unparsable id or count, is swallowed, so the base
            // navigation handling still runs.
            base.OnNavigatedTo(parameters);
            
        }
        #endregion

    }
}
