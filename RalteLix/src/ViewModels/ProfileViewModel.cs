/*
 * Backs a profile screen for either the signed-in user or another user named by a "userId"
 * navigation parameter. On a New navigation it fixes UserId, subscribes to messenger events and
 * starts LoadVisitsData. LoadVisitsData fetches the whole profile on a background task, then
 * assigns the summary lists, totals, follow counts and a newly built map on the main thread. Later
 * arrivals, tab activation through IsActive, and incoming messages either reload at once or set
 * ShouldRefresh, which makes the next arrival or activation reload. Commands mostly open detail
 * pages with UserId, while follow, unfollow and review deletion call services and publish or react
 * to messages.
 */
using RalteLix.Common.Models.Tx;
using RalteLix.Messages;
using RalteLix.Services.Interfaces;
using RalteLix.Utilities;
using RalteLix.ViewModels.Partials;
using Plugin.StoreReview;
using Prism;
using Prism.Common;
using Prism.Navigation;
using Prism.Navigation.TabbedPages;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using TinyMessenger;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.BetterMaps;

namespace RalteLix.ViewModels
{
    /// <summary>
    /// As IActiveAware, a tab host drives IsActive, which triggers OnActivate and OnDeactivate. The
    /// View property takes an IHasMap, and LoadVisitsData places its map in that view's
    /// MapContainer.
    /// </summary>
    public class ProfileViewModel : PrismBaseViewModel, IHasMapViewModel, IActiveAware
    {
        /// <summary>
        /// True when UserId differs from the signed-in user's id. It is set only on a New
        /// navigation. It decides which message subscriptions are made, the pro-only flags, the
        /// follow and edit flags in LoadVisitsData, and the screen-view label.
        /// </summary>
        bool AnotherUser;
        /// <summary>
        /// Tokens of the subscriptions made in OnNavigatedTo. OnNavigatedFrom unsubscribes them
        /// when the page is left by Back navigation.
        /// </summary>
        List<TinyMessageSubscriptionToken> _subscriptions = new List<TinyMessageSubscriptionToken>();
        TinyMessageSubscriptionToken _reviewSubscription;
        IFollowsService FollowsSvc;
        IPageDialogService PageDlgService;
        IReviewsService _reviews;
        IAchievementsService _achievements;
        IEntitlementsService _entitlements;
        IExportService _exporter;

        /// <summary>
        /// Only stores services and builds commands; no data is loaded until OnNavigatedTo.
        /// IsLoading starts true, so the page shows its loading state until the first
        /// LoadVisitsData callback clears it on the main thread.
        /// </summary>
        public ProfileViewModel(IEntitlementsService entitlements, IExportService exporter, IAnalyticsLoggingService analyticsLogging, IPageDialogService pageDlgSvc, IReviewsService reviews, IAchievementsService achievements, IFollowsService followsService, INavigationService navigationService, IAuthenticationService authentication, IUserRegionService userRegions, IProfileService profiles, IAvatarService avatars, IClubDataService clubs, IVisitsService visits, ITinyMessengerHub messaging) : base(navigationService, analyticsLogging, authentication, userRegions, profiles, avatars, clubs, visits, messaging)
        {
            IsLoading = true;


            _achievements = achievements;
            _entitlements = entitlements;
            _exporter = exporter;


            // SVCs
            FollowsSvc = followsService;
            PageDlgService = pageDlgSvc;
            _reviews = reviews;

            // Each AsyncCommand wraps a method of this class. The follow and unfollow handlers run
            // their service call on a thread-pool task and change flags back on the main thread.
            FollowCommand = new AsyncCommand(FollowClicked);
            UnfollowCommand = new AsyncCommand(UnfollowClicked);
            FollowersClickedCommand = new AsyncCommand(NavigateToFollowers);
            FollowingClickedCommand = new AsyncCommand(NavigateToFollowing);

            AddFriendsClicked = new AsyncCommand(NavigateToAddFriends);
            EditProfileClicked = new AsyncCommand(NavigateToEditProfile);

            ViewProgressSummariesCommand = new AsyncCommand(ViewProgressSummariesClicked);
            ViewGroundsCommand = new AsyncCommand(ViewGroundsClicked);
            ViewToursCommand = new AsyncCommand(ViewToursClicked);
            ViewMatchesCommand = new AsyncCommand(ViewMatchesClicked);
            ViewReviewsCommand = new AsyncCommand(ViewReviewsClicked);
            // Navigates without a userId, unlike ViewStatsClickedCommand, which passes UserId to
            // StatsPage.
            StatsCommand = new AsyncCommand(async () => await NavigationService.NavigateAsync("AnalyticsPage"));

            // The tapped review item arrives as the command parameter and becomes
            // FocusedReviewItem. The edit and delete commands act on it, so this command has to
            // run before either of them.
            ReviewOptionsClickedCommand = new AsyncCommand<ReviewItemViewModel>(ShowReviewOptions);

            EditReviewClickedCommand = new AsyncCommand(EditReviewClicked);
            DeleteReviewClickedCommand = new AsyncCommand(DeleteReviewClicked);

            MapClickedCommand = new AsyncCommand(MapClicked);

            ViewStatsClickedCommand = new AsyncCommand(ViewStatsClicked);
            SubscribeClickedCommand = new AsyncCommand(SubscribeClicked);
            ExportClickedCommand = new AsyncCommand(ExportClicked);

            // Selects a tab of the enclosing tabbed page instead of pushing a new page.
            SwitchToGrounds = new AsyncCommand(async () => await NavigationService.SelectTabAsync("AddGroundsPage"));
            // Created once and afterwards only cleared and refilled, so Locations always returns
            // this same instance.
            _locations = new ObservableCollection<MapLocationViewModel>();
        }

        /// <summary>
        /// Sets IsBusy around exporting all of UserId's data to a spreadsheet through the export
        /// service.
        /// </summary>
        private async Task ExportClicked()
        {
            IsBusy = true;
            await _exporter.ExportAllToXls(UserId);
            IsBusy = false;
        }

        /// <summary>
        /// Passes UserId, so the stats page shows the profile being viewed, which may belong to
        /// another user.
        /// </summary>
        private async Task ViewStatsClicked()
        {
            var p = new NavigationParameters();
            p.Add("userId", UserId);
            await NavigationService.NavigateAsync("StatsPage", p);
        }


        /// <summary>
        /// The NavigationPage prefix wraps the subscription editor in its own navigation page.
        /// </summary>
        private async Task SubscribeClicked()
        {
            await this.NavigationService.NavigateAsync("NavigationPage/EditSubscriptionPage");
        }


        private async Task MapClicked()
        {
            var p = new NavigationParameters();
            p.Add("userId", UserId);
            await NavigationService.NavigateAsync("MapDistancePage", p);
        }


        /// <summary>
        /// Asks for confirmation first. The options panel is hidden whatever the answer, and only
        /// the Delete choice goes on to DeleteReview.
        /// </summary>
        private async Task DeleteReviewClicked()
        {
            var confirm = await PageDlgService.DisplayAlertAsync("Delete review", "Are you sure you want to delete this review?", "Delete", "Cancel");
            ReviewOptionsVisible = false;
            if (confirm)
            {
                DeleteReview();
            }
        }

        /// <summary>
        /// Reloads just the user's reviews, calling ReviewsByUser with 0 and 2, without fetching
        /// the whole profile again. The loading flag is set on the main thread and the fetch runs
        /// on a thread-pool task. Every bindable property is then assigned back on the main thread.
        /// </summary>
        private void LoadReviewsAndPhotos()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                IsLoadingReviews = true;
            });

            Task.Run(async () =>
            {
                try
                {
                    var reviews = await _reviews.ReviewsByUser(UserId, 0, 2);



                    // A null Items gives an empty list, so revs is never null when it is assigned
                    // below.
                    List<ReviewItemViewModel> revs = reviews.Items?.Select(i => new ReviewItemViewModel(Authentication, Avatars, NavigationService, Messaging, i, false, false))?.ToList() ?? new List<ReviewItemViewModel>();
                    if (revs != null && revs.Count > 0)
                    {
                        // The last review hides its separator, so the list ends without a trailing
                        // divider.
                        revs.Last().ShowSeperator = false;
                    }



                    Device.BeginInvokeOnMainThread(() =>
                    {
                        IsLoadingReviews = false;
                        SummaryReviews = revs;
                        TotalReviews = reviews?.ItemsTotal ?? 0;
                        HasReviews = TotalReviews > 0;
                        // Recomputed here because HasReviews may have changed. HasVisits,
                        // HasMatches and HasTours keep the values set by the last LoadVisitsData.
                        HasNoActivities = !HasVisits && !HasMatches && !HasTours && !HasReviews;
                    });
                }
                catch (Exception ex)
                {
                }
            });
        }

        /// <summary>
        /// Removes the focused item from the shown list at once, then deletes it through the review
        /// service on a thread-pool task. Only when the service reports success does it reload the
        /// reviews from the server through LoadReviewsAndPhotos, queued on the main thread.
        /// </summary>
        private void DeleteReview()
        {
            // remove from list
            SummaryReviews.Remove(FocusedReviewItem);
            Task.Run(async () =>
            {
                bool succeeded = await _reviews.Delete(FocusedReviewItem.Id);
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (succeeded)
                    {
                        LoadReviewsAndPhotos();
                    }
                });
            });
        }

        /// <summary>
        /// Hides the options panel, then opens the review editor with FocusedReviewItem's id.
        /// ShowReviewOptions must have set that item first.
        /// </summary>
        private async Task EditReviewClicked()
        {
            ReviewOptionsVisible = false;

            var p = new NavigationParameters();
            p.Add("reviewId", FocusedReviewItem.Id);
            await NavigationService.NavigateAsync("EditReviewPage", p);
        }

        /// <summary>
        /// Set only by ShowReviewOptions and read by the edit and delete handlers.
        /// </summary>
        public ReviewItemViewModel FocusedReviewItem { get; private set; }
        public ICommand FollowCommand { get; }
        public ICommand StatsCommand { get; }
        public ICommand ReviewOptionsClickedCommand { get; }
        public ICommand DeleteReviewClickedCommand { get; }
        public ICommand MapClickedCommand { get; }
        public ICommand ViewStatsClickedCommand { get; }
        public AsyncCommand SubscribeClickedCommand { get; }
        public AsyncCommand ExportClickedCommand { get; }
        public ICommand EditReviewClickedCommand { get; }


        private bool _reviewOptionsVisible;
        /// <summary>
        /// Visibility of the edit and delete options for FocusedReviewItem. ShowReviewOptions shows
        /// them, and both the edit and delete handlers hide them again.
        /// </summary>
        public bool ReviewOptionsVisible
        {
            get => _reviewOptionsVisible;

            set
            {
                SetProperty(ref _reviewOptionsVisible, value);
            }
        }

        private bool _showStats;
        /// <summary>
        /// Set in OnNavigatedTo: true only for a pro user viewing their own profile.
        /// </summary>
        public bool ShowStats
        {
            get => _showStats;

            set
            {
                SetProperty(ref _showStats, value);
            }
        }

        private bool _canExport;
        /// <summary>
        /// Follows the same rule as ShowStats: pro and own profile.
        /// </summary>
        public bool CanExport
        {
            get => _canExport;
            set => SetProperty(ref _canExport, value);
        }

        private bool _canSubscribe;
        /// <summary>
        /// The reverse entitlement case: true only for a non-pro user on their own profile. On
        /// another user's profile ShowStats, CanExport and CanSubscribe are all false.
        /// </summary>
        public bool CanSubscribe
        {
            get => _canSubscribe;
            set => SetProperty(ref _canSubscribe, value);
        }

        /// <summary>
        /// Finishes synchronously. Awaiting an already completed task only gives it the shape
        /// AsyncCommand expects.
        /// </summary>
        private async Task ShowReviewOptions(ReviewItemViewModel obj)
        {
            FocusedReviewItem = obj;
            ReviewOptionsVisible = true;
            await Task.FromResult(true);
        }

        /// <summary>
        /// Returns the navigation task directly instead of awaiting it, which has the same effect
        /// for the command.
        /// </summary>
        private Task ViewToursClicked()
        {
            var p = new NavigationParameters();
            p.Add("userId", UserId);
            return NavigationService.NavigateAsync("ToursPage", p);
        }

        private Position _mapCenter;

        /// <summary>
        /// LoadVisitsData sets this to the position of the last mapped visit and uses it as the
        /// centre of the map span.
        /// </summary>
        public Position MapCenter
        {
            get
            {
                return _mapCenter;
            }

            set
            {
                SetProperty(ref _mapCenter, value);
            }
        }

        private double _mapRadius;

        public double MapRadius
        {
            get
            {
                return _mapRadius;
            }

            set
            {
                SetProperty(ref _mapRadius, value);
            }
        }

        /// <summary>
        /// Does nothing while TotalMatches is 0, so tapping an empty section opens no page.
        /// TotalMatches comes from the last LoadVisitsData.
        /// </summary>
        private async Task ViewMatchesClicked()
        {
            if (TotalMatches == 0)
            {
                return;
            }

            var p = new NavigationParameters();
            p.Add("userId", UserId);
            await NavigationService.NavigateAsync("MatchesPage", p);
        }

        /// <summary>
        /// Guarded the same way. TotalReviews is set by LoadVisitsData and also by
        /// LoadReviewsAndPhotos.
        /// </summary>
        private async Task ViewReviewsClicked()
        {
            if (TotalReviews == 0)
            {
                return;
            }

            var p = new NavigationParameters();
            p.Add("userId", UserId);
            await NavigationService.NavigateAsync("ReviewsPage", p);
        }

        private async Task ViewProgressSummariesClicked()
        {
            var p = new NavigationParameters();
            p.Add("userId", UserId);
            await NavigationService.NavigateAsync("ProgressPage", p);
        }

        private async Task ViewGroundsClicked()
        {
            var p = new NavigationParameters();
            p.Add("userId", UserId);
            await NavigationService.NavigateAsync("GroundsPage", p);
        }


        /// <summary>
        /// Opens the Followers tab only when the count is above zero. NavigateToFollowing applies
        /// the same rule to Following.
        /// </summary>
        private async Task NavigateToFollowers()
        {
            if (Followers > 0)
            {
                await NavigateToFollow("Followers");
            }
        }

        private async Task NavigateToFollowing()
        {
            if (Following > 0)
            {
                await NavigateToFollow("Following");
            }
        }

        /// <summary>
        /// Takes its id and name from CurrentUser, the loaded profile, not from the signed-in user,
        /// so it relies on LoadVisitsData having set CurrentUser. The useModalNavigation parameter
        /// asks Prism to show FollowsPage modally.
        /// </summary>
        private async Task NavigateToFollow(string tabName)
        {
            var p = new NavigationParameters();
            p.Add("userId", CurrentUser.Id);
            p.Add("userFullName", CurrentUser.FullName);
            p.Add("tabName", tabName);
            p.Add("useModalNavigation", true);

            await NavigationService.NavigateAsync("FollowsPage", p);
        }



        /// <summary>
        /// Unsubscribes only on Back navigation. On forward navigation the subscriptions stay in
        /// place, so messages are still handled while a child page is on top. Clearing
        /// loggedStatSinceArrived lets the next arrival log a screen view again.
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
            if (parameters.GetNavigationMode() == NavigationMode.Back)
            {
                _subscriptions.ForEach(s => Messaging.Unsubscribe(s));
            }

            loggedStatSinceArrived = false;
        }

        private int _userId;
        /// <summary>
        /// The setter also raises IsMe, because IsMe is computed from UserId and has no backing
        /// field.
        /// </summary>
        public int UserId
        {
            get
            {
                return _userId;
            }

            set
            {
                SetProperty(ref _userId, value);
                RaisePropertyChanged("IsMe");
            }
        }

        /// <summary>
        /// Declared async void because it overrides a void Prism method. The entitlement flags,
        /// base.OnNavigatedTo and TryLogStat run only after GetIsProUser completes, which may be
        /// after this call has returned to Prism.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            NavigationMode? navMode = null;
            // If GetNavigationMode throws, navMode stays null and the else branch runs, which
            // reloads only when ShouldRefresh is set.
            try
            {
                navMode = parameters.GetNavigationMode();
            }
            catch (Exception ex)
            {
            }

            // New means a fresh push of this page. It is the only case where UserId is chosen and
            // subscriptions are made.
            if (navMode.HasValue && navMode == NavigationMode.New)
            {
                // First time load
                if (parameters.ContainsKey("userId"))
                {
                    // Without a userId parameter the page shows the signed-in user. For example,
                    // userId 42 while signed in as 7 makes AnotherUser true.
                    UserId = parameters.GetValue<int>("userId");
                }
                else
                {
                    UserId = Authentication.CurrentUser.Id;
                }

                AnotherUser = UserId != Authentication.CurrentUser.Id;

                // These six subscriptions react to changes in the signed-in user's own data, so
                // they are made only when the page shows that user.
                if (!AnotherUser)
                {
                    _subscriptions.Add(Messaging.Subscribe<ProfileEditedMessage>(m =>
                    {
                        // A profile edit reloads at once through RefreshUserData.
                        RefreshUserData();

                    }));
                    _subscriptions.Add(Messaging.Subscribe<RefreshVisitsMessage>(c =>
                    {
                        // Only an All-scoped refresh marks the page stale; any other scope is
                        // ignored.
                        if (c.Scope == RefreshVisitsScope.All)
                            RefreshVisitsData();

                    }));
                    _subscriptions.Add(Messaging.Subscribe<FollowsChangedMessage>(m =>
                    {
                        // Fetches only the two follow counts again instead of the whole profile.
                        UpdateFollowingStats();

                    }));
                    _subscriptions.Add(Messaging.Subscribe<MatchAddedMessage>(m =>
                    {
                        // Match and ground changes only mark the page stale. The reload waits for
                        // the next arrival or tab activation.
                        RefreshVisitsData();
                    }));
                    _subscriptions.Add(Messaging.Subscribe<MatchDeletedMessage>(m =>
                    {
                        RefreshVisitsData();
                    }));
                    _subscriptions.Add(Messaging.Subscribe<GroundsVisitedChangedMessage>(m =>
                    {
                        RefreshVisitsData();
                    }));
                }
                // Made for every profile, but the handler reloads reviews only when the message's
                // UserId matches the shown one.
                _subscriptions.Add(Messaging.Subscribe<ReviewsChangedMessage>(mvm =>
                {
                    if(mvm.UserId == UserId)
                        LoadReviewsAndPhotos();
                }));
                LoadVisitsData(false);
            }
            else
            {
                // Back navigation and other arrivals that are not New reload only if a message set
                // ShouldRefresh, and then clear it.
                if (ShouldRefresh)
                {
                    LoadVisitsData(false);
                    ShouldRefresh = false;
                }
            }




            // Checked on every arrival, not only New, so the three flags are recomputed each time
            // the page is navigated to.
            var pro = await _entitlements.GetIsProUser();
            ShowStats = pro && !AnotherUser;
            CanExport = pro && !AnotherUser;
            CanSubscribe = !pro && !AnotherUser;

            base.OnNavigatedTo(parameters);
            // Logs "Other Profile" or "Profile", at most once per arrival.
            TryLogStat(AnotherUser);
        }

        /// <summary>
        /// Only marks the page stale. The reload happens in OnActivate or in the next
        /// OnNavigatedTo.
        /// </summary>
        private void RefreshVisitsData()
        {
            ShouldRefresh = true;
        }

        /// <summary>
        /// Reloads at once, unlike RefreshVisitsData, which defers the reload.
        /// </summary>
        private void RefreshUserData()
        {
            LoadVisitsData(true);
        }

        /// <summary>
        /// The edit model is built from Authentication.CurrentUser, so it always edits the
        /// signed-in user. CanEditProfile is true only on one's own profile.
        /// </summary>
        private async Task NavigateToEditProfile()
        {
            var p = new NavigationParameters();
            p.Add("user", new UserViewModel(Messaging, Visits, Authentication.CurrentUser));

            await NavigationService.NavigateAsync("NavigationPage/EditProfilePage", p);
        }

        private async Task NavigateToAddFriends()
        {
            await NavigationService.NavigateAsync("AddFriendsPage");
        }

        private bool _canGoBack;
        private bool _canAddFriends;
        private bool _canFollow;

        private UserViewModel _currentUser;
        /// <summary>
        /// Replaced with a new UserViewModel on each load. ProfileImage and LargeProfileImage are
        /// derived from its avatar id and have no setters, so LoadVisitsData raises their change
        /// notifications by hand.
        /// </summary>
        public UserViewModel CurrentUser
        {
            get
            {
                return _currentUser;
            }

            set
            {
                SetProperty(ref _currentUser, value);
            }
        }

        private int _groundsVisited;
        public int GroundsVisited
        {
            get
            {
                return _groundsVisited;
            }

            set
            {
                SetProperty(ref _groundsVisited, value);
            }
        }


        private int totalMatches;
        public int TotalMatches
        {
            get
            {
                return totalMatches;
            }

            set
            {
                SetProperty(ref totalMatches, value);
            }
        }

        private int totalTours;
        public int TotalTours
        {
            get
            {
                return totalTours;
            }

            set
            {
                SetProperty(ref totalTours, value);
            }
        }

        private int totalAchievements;
        public int TotalAchievements
        {
            get
            {
                return totalAchievements;
            }

            set
            {
                SetProperty(ref totalAchievements, value);
            }
        }

        private int totalReviews;
        public int TotalReviews
        {
            get => totalReviews;

            set => SetProperty(ref totalReviews, value);
        }

        private List<AchievementSummaryViewModel> _achivementSummaryItems;
        public List<AchievementSummaryViewModel> AchievementSummaryItems
        {
            get
            {
                return _achivementSummaryItems;
            }

            set
            {
                SetProperty(ref _achivementSummaryItems, value);
            }
        }

        private List<DistanceSummaryViewModel> _distanceSummaryItems;
        public List<DistanceSummaryViewModel> DistanceSummaryItems
        {
            get
            {
                return _distanceSummaryItems;
            }

            set
            {
                SetProperty(ref _distanceSummaryItems, value);
            }
        }



        private bool _isLoadingReviews;
        public bool IsLoadingReviews
        {
            get
            {
                return _isLoadingReviews;
            }

            set
            {
                SetProperty(ref _isLoadingReviews, value);
            }
        }



        private bool _hasVisits;
        public bool HasVisits
        {
            get
            {
                return _hasVisits;
            }

            set
            {
                SetProperty(ref _hasVisits, value);
            }
        }

        private bool _showMap;
        public bool ShowMap
        {
            get
            {
                return _showMap;
            }

            set
            {
                SetProperty(ref _showMap, value);
            }
        }

        private bool _hasNoActivities;
        public bool HasNoActivities
        {
            get
            {
                return _hasNoActivities;
            }

            set
            {
                SetProperty(ref _hasNoActivities, value);
            }
        }

        private bool _hasReviews;
        public bool HasReviews
        {
            get
            {
                return _hasReviews;
            }

            set
            {
                SetProperty(ref _hasReviews, value);
            }
        }

        private bool _hasMatches;
        public bool HasMatches
        {
            get
            {
                return _hasMatches;
            }

            set
            {
                SetProperty(ref _hasMatches, value);
            }
        }

        private bool _hasTours;
        public bool HasTours
        {
            get
            {
                return _hasTours;
            }

            set
            {
                SetProperty(ref _hasTours, value);
            }
        }

        private bool _canSortTours;
        public bool CanSortTours
        {
            get
            {
                return _canSortTours;
            }

            set
            {
                SetProperty(ref _canSortTours, value);
            }
        }

        private bool _canSortMatches;
        public bool CanSortMatches
        {
            get
            {
                return _canSortMatches;
            }

            set
            {
                SetProperty(ref _canSortMatches, value);
            }
        }


        private bool _canSortGrounds;
        public bool CanSortGrounds
        {
            get
            {
                return _canSortGrounds;
            }

            set
            {
                SetProperty(ref _canSortGrounds, value);
            }
        }

        /// <summary>
        /// Computed on every read. Before the first load CurrentUser is null, so a null id goes to
        /// the avatar service.
        /// </summary>
        public ImageSource ProfileImage
        {
            get
            {
                return Avatars.ProfileImage(CurrentUser?.AvatardId);
            }
        }
        public ImageSource LargeProfileImage
        {
            get
            {
                return Avatars.LargeProfileImage(CurrentUser?.AvatardId);
            }
        }

        private int _followers;
        public int Followers
        {
            get
            {
                return _followers;
            }

            set
            {
                SetProperty(ref _followers, value);
            }
        }

        private int _following;
        public int Following
        {
            get
            {
                return _following;
            }

            set
            {
                SetProperty(ref _following, value);
            }
        }


        /// <summary>
        /// Computed on every read from the signed-in id and UserId. It can disagree with
        /// AnotherUser only if UserId changes outside OnNavigatedTo.
        /// </summary>
        public bool IsMe
        {
            get
            {
                return Authentication.CurrentUser.Id == UserId;
            }
        }


        /// <summary>
        /// Fetches the whole profile in one service call on a thread-pool task and builds the view
        /// models there. It then assigns every bindable property in a single main-thread callback.
        /// IsLoading is cleared in that callback's finally block, or by the outer catch if the
        /// fetch or projection throws, so it is reset on both paths. Errors are reported with
        /// UserId attached.
        /// </summary>
        private void LoadVisitsData(bool forceRefresh)
        {
            IsLoading = true;

            Task.Run(async () =>
            { 
                try
                {
                    var profile = await Profiles.UserProfileAsync(UserId);
                    // A null Matches leaves SummaryMatches null. MappedVisits, Achievements,
                    // MatchVisits and ToursVisits are used without a check, so the service has to
                    // return them non-null. If one is null, the outer catch reports the error and
                    // clears IsLoading.
                    var matches = profile.Matches?.Select(v => new MatchViewModel(v, NavigationService))?.ToList();

                    var mapMarkers = profile.MappedVisits.Select(g => new RalteLix.Common.Models.Tx.MapPoint()
                    {
                        Lat = g.Lat,
                        Long = g.Long,
                        Type = g.Type
                    }).ToList();

                    // Left as a lazy query and enumerated with ToList inside the main-thread
                    // callback, where an exception is caught by the inner try.
                    var achivementsSummary = profile.Achievements.Select(a => new AchievementSummaryViewModel(a, NavigationService, UserId));
                    // An empty BadgeUri becomes null instead of a Uri. A non-empty value has to be
                    // an absolute URI string, or the Uri constructor throws.
                    var grounds = profile.MatchVisits.Select(v => new VisitViewModel(NavigationService)
                    {
                        GroundId = v.GroundId,
                        ClubId = v.ClubId,
                        GroundName = v.GroundName,
                        GroundIsActive = v.GroundIsActive,
                        ClubName = v.ClubName,
                        BadgeUri = string.IsNullOrEmpty(v.BadgeUri) ? null : new Uri(v.BadgeUri),
                        League = v.CompetitionName
                    })?.ToList();

                    // Tours use the same projection as grounds, taken from ToursVisits.
                    var tours = profile.ToursVisits.Select(v => new VisitViewModel(NavigationService)
                    {
                        GroundId = v.GroundId,
                        ClubId = v.ClubId,
                        GroundName = v.GroundName,
                        GroundIsActive = v.GroundIsActive,
                        ClubName = v.ClubName,
                        League = v.CompetitionName,
                        BadgeUri = string.IsNullOrEmpty(v.BadgeUri) ? null : new Uri(v.BadgeUri)
                    })?.ToList();

                    // The same review projection as LoadReviewsAndPhotos, except the last
                    // constructor flag is true. A null Reviews or Items gives an empty list.
                    var revs = profile.Reviews?.Items?.Select(r => new ReviewItemViewModel(Authentication, Avatars, NavigationService, Messaging, r, false, true))?.ToList();
                    if(revs == null)
                    {
                        revs = new List<ReviewItemViewModel>();
                    }
                    var lastReview = revs?.LastOrDefault();
                    if (lastReview != null)
                    {
                        lastReview.ShowSeperator = false;
                    }

                    Device.BeginInvokeOnMainThread(() => {

                        try
                        {
                            AchievementSummaryItems = achivementsSummary.ToList();
                            TotalAchievements = profile.TotalAchievements;

                            // A one-item list holding both travelled distances in meters, tagged
                            // with UserId.
                            DistanceSummaryItems = new List<DistanceSummaryViewModel>() {
                    new DistanceSummaryViewModel(profile.Distances.MatchesMetersTravelled, profile.Distances.GroundsMetersTravelled, NavigationService)
                    {
                        UserId = UserId
                    }
                };


                            SummaryMatches = matches;
                            TotalMatches = profile.TotalMatches;
                            SummaryReviews = revs;
                            TotalReviews = profile.Reviews?.ItemsTotal ?? 0;

                            // Must be set before the AnotherUser branch, which reads
                            // CurrentUser.IFollow.
                            CurrentUser = new UserViewModel(Messaging, Visits, profile.UserDetails);

                            // With no mapped visits, the existing locations and map are left as
                            // they are, and ShowMap below becomes false.
                            if (mapMarkers != null && mapMarkers.Any())
                            {
                                // Clearing first stops a reload from duplicating pins. A marker of
                                // type "Current" gets the current-ground tint, and any other type
                                // gets the historic tint.
                                _locations.Clear();
                                mapMarkers.ForEach(p => {
                                    _locations.Add(new MapLocationViewModel("", "", p.Type == "Current" ? ColourConstants.CURRENT_GROUND_TINT : ColourConstants.HISTORIC_GROUND_TINT, new Position(p.Lat, p.Long)));
                                });
                                // The centre is the last marker. For example, markers at (51.5,
                                // -0.1) and then (53.4, -2.2) centre the map on (53.4, -2.2).
                                MapCenter = mapMarkers
                                .Select(mp => new Position(mp.Lat, mp.Long))
                                .Last();

                                // A new Map is built on each load, spanning 800 miles around
                                // MapCenter and bound to Locations. View must be assigned by the
                                // page before this runs; if it is null, the inner catch reports
                                // the error and IsLoading is still cleared.
                                var m = new Map(MapSpan.FromCenterAndRadius(MapCenter, Distance.FromMiles(800)))
                                {
                                    ItemsSource = Locations,
                                };


                                m.HeightRequest = 300;
                                // InputTransparent lets touches pass through, so the map works as
                                // a static preview and MapClickedCommand can handle taps.
                                m.InputTransparent = true;
                                // Each location becomes a Pin bound to its Description, Position
                                // and Colour properties.
                                m.ItemTemplate = new DataTemplate(() =>
                                {
                                    Pin pin = new Pin();
                                    pin.SetBinding(Pin.LabelProperty, "Description");
                                    pin.SetBinding(Pin.PositionProperty, "Position");
                                    pin.SetBinding(Pin.TintColorProperty, "Colour");
                                    return pin;
                                });

                                // A reload replaces the map rather than adding a second one.
                                View.MapContainer.Children.Clear();
                                View.MapContainer.Children.Add(m);
                            }

                            // True only when at least one marker exists.
                            ShowMap = mapMarkers?.Any() == true && mapMarkers?.Count() > 0;

                            SummaryGrounds = grounds;
                            SummaryTours = tours;
                            TotalTours = profile.TotalTourVisits;
                            GroundsVisited = profile.TotalMatchVisits;
                            // Each Has flag comes from a total. For example, 3 grounds with 0
                            // matches, tours and reviews gives HasVisits true and HasNoActivities
                            // false. HasNoActivities is true only when all four totals are 0.
                            HasVisits = GroundsVisited > 0;
                            HasMatches = TotalMatches > 0;
                            HasTours = TotalTours > 0;
                            HasReviews = TotalReviews > 0;
                            HasNoActivities = !HasVisits && !HasMatches && !HasTours && !HasReviews;

                            // followers
                            Followers = profile.TotalFollowers;
                            Following = profile.TotalFollowing;

                            // On another user's profile, add-friends and edit are hidden, back is
                            // shown, and follow or unfollow is chosen from IFollow. The return
                            // skips the own-profile settings below, so only ProfileImage is raised
                            // here.
                            if (AnotherUser)
                            {

                                CanAddFriends = false;
                                CanEditProfile = false;
                                CanGoBack = true;
                                RaisePropertyChanged("ProfileImage");

                                CanBeFollowed = !CurrentUser.IFollow;
                                CanBeUnfollowed = CurrentUser.IFollow;

                                return;
                            }



                            // On one's own profile, add-friends and edit are offered and follow is
                            // not.
                            CanAddFriends = true;
                            CanEditProfile = true;
                            CanGoBack = false;
                            CanBeFollowed = false;

                            RaisePropertyChanged("LargeProfileImage");
                            RaisePropertyChanged("ProfileImage");
                        }
                        catch (Exception ex)
                        {
                            // Errors during assignment are reported, and the finally block still
                            // clears IsLoading.
                            Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, new Dictionary<string, string> { ["UserId"] = UserId.ToString() });
                        }
                        finally
                        {
                            IsLoading = false;
                        }
                    });
                }
                catch (Exception ex)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, new Dictionary<string, string> { ["UserId"] = UserId.ToString() });
                    // The failure came before the main-thread callback was queued, so IsLoading is
                    // cleared here instead.
                    Device.BeginInvokeOnMainThread(() => IsLoading = false);
                }
            });


        }

        /// <summary>
        /// Fetches only the two follow counts on a thread-pool task. If either call throws, the
        /// error is reported and both counts are still written, using 0 for any call that did not
        /// finish. For example, FollowedByCount returning 5 and FollowingCount throwing gives
        /// Followers 5 and Following 0.
        /// </summary>
        private void UpdateFollowingStats()
        {
            Task.Run(async () =>
            {
                try
                {
                    var followedByCount = 0;
                    var followingCount = 0;
                    try
                    {

                        followedByCount = await FollowsSvc.FollowedByCount(UserId);
                        followingCount = await FollowsSvc.FollowingCount(UserId);

                    }
                    catch (Exception ex)
                    {
                        Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, new Dictionary<string, string> { ["UserId"] = UserId.ToString() });
                    }

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Followers = followedByCount;
                        Following = followingCount;
                    });
                }
                catch (Exception ex)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, new Dictionary<string, string> { ["UserId"] = UserId.ToString() });
                }
            });
        }

        /// <summary>
        /// The Summary lists are replaced as whole lists on each load instead of being changed in
        /// place, so SetProperty raises a change for each new list.
        /// </summary>
        public List<MatchViewModel> SummaryMatches { get => _summarymatches; set => SetProperty(ref _summarymatches, value); }
        public List<ReviewItemViewModel> SummaryReviews { get => _summaryReviews; set => SetProperty(ref _summaryReviews, value); }
        public List<VisitViewModel> Grounds { get => _grounds; set => SetProperty(ref _grounds, value); }
        public List<VisitViewModel> SummaryGrounds { get => _summarygrounds; set => SetProperty(ref _summarygrounds, value); }
        public List<VisitViewModel> Tours { get => _tours; set => SetProperty(ref _tours, value); }
        public List<VisitViewModel> SummaryTours { get => _summarytours; set => SetProperty(ref _summarytours, value); }
        public ICommand UnfollowCommand { get; }

        private List<MatchViewModel> _summarymatches;
        private List<ReviewItemViewModel> _summaryReviews;
        private List<VisitViewModel> _grounds;
        private List<VisitViewModel> _summarygrounds;
        private List<VisitViewModel> _tours;
        private List<VisitViewModel> _summarytours;

        /// <summary>
        /// Calls the follow service on a thread-pool task, and a thrown error counts as failure.
        /// Only on success are the flags flipped on the main thread and a FollowsChangedMessage
        /// published. On the signed-in user's own profile page, that message triggers
        /// UpdateFollowingStats.
        /// </summary>
        private async Task FollowClicked()
        {
            await Task.Run(async () =>
            {
                var response = false;
                try
                {
                    response = await FollowsSvc.FollowUser(UserId);
                }
                catch (Exception ex)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, new Dictionary<string, string> { ["UserId"] = UserId.ToString() });
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    if (response)
                    {
                        CanBeUnfollowed = true;
                        CanBeFollowed = false;
                        Messaging.Publish<FollowsChangedMessage>(new FollowsChangedMessage() { UserId = UserId, IsFollowed = true });
                    }
                });
            });
        }

        /// <summary>
        /// The mirror of FollowClicked: on success it offers follow again and publishes IsFollowed
        /// false.
        /// </summary>
        private async Task UnfollowClicked()
        {
            await Task.Run(async () =>
            {
                var response = false;
                try
                {
                    response = await FollowsSvc.UnfollowUser(UserId);
                }
                catch (Exception ex)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, new Dictionary<string, string> { ["UserId"] = UserId.ToString() });
                }
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (response)
                    {
                        CanBeUnfollowed = false;
                        CanBeFollowed = true;
                        Messaging.Publish<FollowsChangedMessage>(new FollowsChangedMessage() { UserId = UserId, IsFollowed = false });
                    }
                });
            });
        }

        public ICommand SwitchToGrounds { get; }
        public ICommand EditProfileClicked { get; }
        public ICommand ViewProgressSummariesCommand { get; }
        public ICommand ViewGroundsCommand { get; }
        public ICommand ViewToursCommand { get; }
        public ICommand ViewMatchesCommand { get; }
        public ICommand ViewReviewsCommand { get; }
        public ICommand AddFriendsClicked { get; }
        public ICommand FollowersClickedCommand { get; }
        public ICommand FollowingClickedCommand { get; }
        public ICommand SortMatchesClickedCommand { get; }
        public ICommand SortGroundsClickedCommand { get; }
        public ICommand SortToursClickedCommand { get; }
        public bool CanGoBack { get => _canGoBack; set => SetProperty(ref this._canGoBack, value); }
        public bool CanAddFriends
        {
            get
            {
                return _canAddFriends;
            }

            set
            {
                SetProperty(ref _canAddFriends, value);
            }
        }

        public bool _canBeFollowed;
        /// <summary>
        /// CanBeFollowed and CanBeUnfollowed are set opposite to each other by the AnotherUser
        /// branch of LoadVisitsData and by the follow and unfollow handlers.
        /// </summary>
        public bool CanBeFollowed { get => _canBeFollowed; set => SetProperty(ref this._canBeFollowed, value); }
        public bool _canBeUnfollowed;
        public bool CanBeUnfollowed { get => _canBeUnfollowed; set => SetProperty(ref this._canBeUnfollowed, value); }
        public bool CanEditProfile { get => _canEditProfile; set => SetProperty(ref _canEditProfile, value); }

        private bool _canEditProfile;
        /// <summary>
        /// A read-only view of _locations, used as the map's ItemsSource.
        /// </summary>
        public IEnumerable<MapLocationViewModel> Locations => _locations;

        private readonly ObservableCollection<MapLocationViewModel> _locations;

        public event EventHandler IsActiveChanged;
        private IHasMap mapView;

        /// <summary>
        /// Supplied by the page. LoadVisitsData puts the map it builds into this view's
        /// MapContainer.
        /// </summary>
        public IHasMap View
        {
            get
            {
                return mapView;
            }

            set
            {
                mapView = value;
            }
        }

        /// <summary>
        /// Set by RefreshVisitsData and cleared after the reload it causes in OnNavigatedTo or
        /// OnActivate.
        /// </summary>
        public bool ShouldRefresh { get; set; }

        /// <summary>
        /// Resetting the flag lets a return to this tab log a screen view again.
        /// </summary>
        private void OnDeactivate()
        {
            loggedStatSinceArrived = false;
        }

        /// <summary>
        /// Runs a pending deferred reload, then logs a screen view. It passes false, so activation
        /// always logs "Profile".
        /// </summary>
        private void OnActivate()
        {
            if (ShouldRefresh)
            {
                LoadVisitsData(false);
                ShouldRefresh = false;
            }
            TryLogStat(false);
        }

        private bool _IsActive;
        public bool IsActive
        {
            get
            {
                return _IsActive;
            }

            set
            {
                // Hooks run only on an actual change. For example, setting true twice activates
                // only once.
                var isChanging = value != _IsActive;
                _IsActive = value;
                if (isChanging)
                {
                    if (value)
                        OnActivate();
                    else
                        OnDeactivate();
                }
            }
        }

        /// <summary>
        /// Set by TryLogStat and cleared by OnNavigatedFrom and OnDeactivate, which limits logging
        /// to one screen view per arrival or activation.
        /// </summary>
        private bool loggedStatSinceArrived;

        /// <summary>
        /// The label depends only on the argument, not on AnotherUser.
        /// </summary>
        private void TryLogStat(bool isAnotherUser = false)
        {
            if (loggedStatSinceArrived)
            {
                return;
            }

            if (isAnotherUser)
            {
                LogScreenView("Other Profile");
            }
            else
            {
                LogScreenView("Profile");
            }



            loggedStatSinceArrived = true;
        }
    }
}
