/*
 * Shows two paged lists of users tied to one user id: the followers and the users followed. A
 * shared helper turns each service page into contact rows. A new navigation reads the user id,
 * name and starting tab, then loads the first page of both lists at once. Refresh commands clear a
 * list and reload it from offset zero, and load-more commands append the next page starting at the
 * current row count. Each list keeps a flag saying whether its last page was full, and only that
 * flag allows a further load-more.
 */
using RalteLix.Common.Models.Tx;
using RalteLix.Services.Interfaces;
using RalteLix.ViewModels.Partials;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using TinyMessenger;
using Xamarin.CommunityToolkit.ObjectModel;

namespace RalteLix.ViewModels
{
    /// <summary>
    /// A user's followers and the users they follow, two tabs that page in 20 at a time. Each row
    /// opens that user's profile.
    /// </summary>
    public class FollowsViewModel : PrismBaseViewModel
    {
        /// <summary>
        /// Rows asked for per request; AddPage compares the size of a returned page with this to
        /// decide whether more may follow.
        /// </summary>
        private const int PageSize = 20;

        private readonly IFollowsService FollowsSvc;
        private readonly IContactsService ContactsSvc;
        private int _userId;
        private string _fullName;
        private int _selectedIndex;
        private bool _isLoadingFollowers;
        private bool _isLoadingMoreFollowers;
        private bool _isLoadingFollowing;
        private bool _isLoadingMoreFollowing;
        /// <summary>
        /// True only after a full page came back; while false, LoadMoreFollowers does nothing, and
        /// _moreFollowing plays the same part for the other list.
        /// </summary>
        private bool _moreFollowers;
        private bool _moreFollowing;

        public FollowsViewModel(IAnalyticsLoggingService analyticsLogging,
            IContactsService contacts,
            IFollowsService follows,
            INavigationService navigationService,
            IAuthenticationService authentication,
            IUserRegionService userRegions,
            IProfileService profiles,
            IAvatarService avatars,
            IClubDataService clubs,
            IVisitsService visits,
            ITinyMessengerHub messaging) : base(navigationService, analyticsLogging, authentication, userRegions, profiles, avatars, clubs, visits, messaging)
        {
            FollowsSvc = follows;
            ContactsSvc = contacts;

            RefreshFollowersCommand = new AsyncCommand(LoadFollowers);
            LoadMoreFollowersCommand = new AsyncCommand(LoadMoreFollowers);
            RefreshFollowingCommand = new AsyncCommand(LoadFollowing);
            LoadMoreFollowingCommand = new AsyncCommand(LoadMoreFollowing);
        }

        public string FullName { get => _fullName; set => SetProperty(ref _fullName, value); }

        /// <summary>0 shows the followers, 1 the users followed.</summary>
        public int SelectedIndex { get => _selectedIndex; set => SetProperty(ref _selectedIndex, value); }

        public ObservableCollection<ContactViewModel> Followers { get; } = new ObservableCollection<ContactViewModel>();

        public ObservableCollection<ContactViewModel> Following { get; } = new ObservableCollection<ContactViewModel>();

        public bool HasFollowers => Followers.Any();

        public bool HasFollowing => Following.Any();

        public bool IsLoadingFollowers { get => _isLoadingFollowers; set => SetProperty(ref _isLoadingFollowers, value); }

        public bool IsLoadingMoreFollowers { get => _isLoadingMoreFollowers; set => SetProperty(ref _isLoadingMoreFollowers, value); }

        public bool IsLoadingFollowing { get => _isLoadingFollowing; set => SetProperty(ref _isLoadingFollowing, value); }

        public bool IsLoadingMoreFollowing { get => _isLoadingMoreFollowing; set => SetProperty(ref _isLoadingMoreFollowing, value); }

        public ICommand RefreshFollowersCommand { get; }
        public ICommand LoadMoreFollowersCommand { get; }
        public ICommand RefreshFollowingCommand { get; }
        public ICommand LoadMoreFollowingCommand { get; }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // Returning to this page keeps the lists and tab as they were; only a new navigation
            // reads the parameters and loads.
            if (parameters.GetNavigationMode() != NavigationMode.New)
            {
                return;
            }

            _userId = parameters.GetValue<int>("userId");
            FullName = parameters.GetValue<string>("userFullName");
            // Any tab name other than Following, including a missing one, opens on followers
            // (index 0).
            SelectedIndex = parameters.GetValue<string>("tabName") == "Following" ? 1 : 0;
            LogScreenView("Follows");

            // Both first pages are requested together. AddPage catches service failures, so one
            // list failing still lets the other fill, and IsLoading is cleared after both finish.
            await Task.WhenAll(LoadFollowers(), LoadFollowing());
            IsLoading = false;
        }

        private async Task LoadFollowers()
        {
            // A refresh starts over: the rows are dropped and the first page is asked for at
            // offset 0.
            Followers.Clear();
            _moreFollowers = await AddPage(Followers, FollowsSvc.Followers(_userId, 0, PageSize));
            // HasFollowers is computed from the collection, so the view is told to re-read it once
            // the reload ends. Load-more runs only after a full page, when the list is already
            // non-empty, so it needs no such notice.
            RaisePropertyChanged(nameof(HasFollowers));
            IsLoadingFollowers = false;
        }

        private async Task LoadMoreFollowers()
        {
            // Skips when the last page was short or failed, and while a previous load-more is
            // still running, so repeated scroll triggers don't request the same offset twice.
            if (!_moreFollowers || IsLoadingMoreFollowers)
            {
                return;
            }

            IsLoadingMoreFollowers = true;
            // The offset is the number of rows already shown: after two full pages Followers.Count
            // is 40, so the request asks for rows 40 onward.
            _moreFollowers = await AddPage(Followers, FollowsSvc.Followers(_userId, Followers.Count, PageSize));
            IsLoadingMoreFollowers = false;
        }

        private async Task LoadFollowing()
        {
            Following.Clear();
            _moreFollowing = await AddPage(Following, FollowsSvc.Following(_userId, 0, PageSize));
            RaisePropertyChanged(nameof(HasFollowing));
            IsLoadingFollowing = false;
        }

        private async Task LoadMoreFollowing()
        {
            if (!_moreFollowing || IsLoadingMoreFollowing)
            {
                return;
            }

            IsLoadingMoreFollowing = true;
            // Same offset rule as LoadMoreFollowers, counted on the rows of the Following list.
            _moreFollowing = await AddPage(Following, FollowsSvc.Following(_userId, Following.Count, PageSize));
            IsLoadingMoreFollowing = false;
        }

        /// <summary>
        /// Adds one page of users to the list; true when the page was full, so another may follow.
        /// A failed call adds nothing and stops the paging.
        /// </summary>
        private async Task<bool> AddPage(ObservableCollection<ContactViewModel> items, Task<List<Friend>> page)
        {
            // Stays null when the awaited call throws, and the loop below treats null as an empty
            // page.
            List<Friend> friends = null;
            try
            {
                friends = await page;
            }
            catch (Exception ex)
            {
                // The failure is reported and swallowed, so callers never see an exception from
                // here.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            foreach (var f in friends ?? new List<Friend>())
            {
                // A row offers Follow (IsActiveUser) unless the user already follows them, when it offers Unfollow.
                items.Add(new ContactViewModel(ContactsSvc, Messaging, Authentication, Avatars, NavigationService, FollowsSvc, f) { IsActiveUser = !f.IFollow });
            }

            // A full page of 20 returns true. A page of 13 rows returns false, and so does a
            // failed call, because a null Count compares unequal. Either way paging for that list
            // ends until the next refresh.
            return friends?.Count == PageSize;
        }
    }
}
