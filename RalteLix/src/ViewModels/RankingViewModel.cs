/*
 * View model for a two-tab ranking screen: one tab lists the user's club members ranked from visit
 * data, the other lists the contacts the user follows. Each list has its own TaskLoaderNotifier,
 * whose load starts on first (New) navigation and again on activation unless it is already running
 * or has succeeded. Screen-view analytics go through TryLogStat. There, loggedStatSinceArrived
 * lets only one arrival log happen per visit, while tab switches log every time. A messenger
 * subscription is taken on New navigation and released on Back navigation.
 */
using Prism;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using RalteLix.Messages;
using RalteLix.Services.Interfaces;
using RalteLix.ViewModels.Interfaces;
using RalteLix.ViewModels.Partials;
using RalteLix.Views;
using RalteLix.Common.Models.Tx;
using Sharpnado.TaskLoaderView;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Input;
using TinyMessenger;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RalteLix.ViewModels
{
    public class RankingViewModel : PrismBaseViewModel, IActiveAware 
    {
        private IFollowsService FollowsSvc;
        private IContactsService ContactsSvc;
        private IList<IRankItem> _clubFriends;
        private bool _IsActive;
        /// <summary>
        /// True once a screen view has been logged since the page arrived or became active. It is
        /// cleared by OnDeactivate and OnNavigatedFrom, and it blocks only arrival logs, not
        /// tab-change logs.
        /// </summary>
        private bool loggedStatSinceArrived = false;
        /// <summary>
        /// Returned by Subscribe in OnNavigatedTo and handed back to Unsubscribe when the page is
        /// left by Back navigation.
        /// </summary>
        private TinyMessageSubscriptionToken _followsChangedMessageToken;
        private int _selectedTabIndex;

        public RankingViewModel(IAnalyticsLoggingService analyticsLogging,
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
            this.FollowsSvc = follows;
            this.ContactsSvc = contacts;

            Loader = new TaskLoaderNotifier<List<IRankItem>>();
            LoaderFollows = new TaskLoaderNotifier<List<ContactViewModel>>();
            EditProfileClicked = new AsyncCommand(NavigateToEditProfile);
            AddFriendsClicked = new AsyncCommand(NavigateToAddFriends);
        }

        public IList<IRankItem> ClubFriends
        {
            get => _clubFriends;
            set => SetProperty(ref _clubFriends, value);
        }

        public event EventHandler IsActiveChanged;

        /// <summary>
        /// Implements IActiveAware: the setter stores the flag, then runs OnActivate for true or
        /// OnDeactivate for false, on every assignment, even when the value is unchanged.
        /// </summary>
        public bool IsActive
        {
            get => _IsActive;
            set
            {
                _IsActive = value;
                if (value)
                {                   
                    OnActivate();
                }
                else
                {                    
                    OnDeactivate();
                }
            }
        }

        private void OnDeactivate()
        {
            loggedStatSinceArrived = false;
        }

        /// <summary>
        /// Starts a loader only if it is neither running nor successfully completed. An in-flight
        /// or finished load is not repeated, but a never-started or faulted one is retried.
        /// </summary>
        private void OnActivate()
        {          
            if (!Loader.IsRunningOrSuccessfullyCompleted)
            {
                Loader.Load(_ =>
                                LoadClubUsers());
            }
            if (!LoaderFollows.IsRunningOrSuccessfullyCompleted)
            {
                LoaderFollows.Load(_ =>
                                  LoadFollowsUsers());
            }
            // Arrival log; skipped if one was already logged since arriving.
            this.TryLogStat(this.SelectedTabIndex);
        }

        public int SelectedTabIndex
        {
            get => _selectedTabIndex;
            set
            {
                SetProperty(ref _selectedTabIndex, value);
                // Passing false bypasses the once-per-arrival check, so each tab change logs.
                // Index 1 logs "Ranking - Team"; any other index logs "Ranking - Connections".
                this.TryLogStat(value, false);
            }
        }

        public TaskLoaderNotifier<List<IRankItem>> Loader { get; }
        public TaskLoaderNotifier<List<ContactViewModel>> LoaderFollows { get; }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {        
            // Only a New navigation subscribes and restarts both loads unconditionally. Other
            // modes, such as returning via Back, keep the current results.
            if (parameters.GetNavigationMode() == NavigationMode.New)
            {                               
                _followsChangedMessageToken = this.Messaging.Subscribe<FollowsChangedMessage>(m =>
                {
                    return;
                });
                Loader.Load(_ =>
                                LoadClubUsers());
                LoaderFollows.Load(_ =>
                                LoadFollowsUsers());
            }         
            base.OnNavigatedTo(parameters);
            this.TryLogStat(this.SelectedTabIndex);
        }

        async Task<List<ContactViewModel>> LoadFollowsUsers()
        {                              
            // A null result from Follows becomes an empty list, so the loader receives an empty
            // list rather than null. Each Friend is wrapped in a ContactViewModel that shares this
            // view model's services.
            return new List<ContactViewModel>((await this.FollowsSvc.Follows(true) ?? new List<Common.Models.Tx.Friend>()).Select(f => new ContactViewModel(ContactsSvc, Messaging, Authentication, Avatars, NavigationService, FollowsSvc, f)));        
        }      
      
        private async Task<List<IRankItem>> LoadClubUsers()
        {     
            // With no club id the loader's result is null rather than an empty list.
            if (this.Authentication.CurrentUser.Club?.Id == null)
            {
                return null;
            }
            var rankingView = await this.Visits.RankingView();
            List<IRankItem> users = new List<IRankItem>();
            var first = true;
            // Sections are flattened into one list, with a RankItemSeperator between consecutive
            // sections but none before the first. For example, sections of 3 and 2 members give 3
            // items, a separator, then 2 items: 6 in all. Null sections give an empty list.
            if (rankingView.RankingSections is not null)
            {
                foreach (var rankingSection in rankingView.RankingSections)
                {
                    if (!first)
                    {
                        users.Add(new RankItemSeperator());
                    }
                    users.AddRange(rankingSection.Select(rf => new RankedFriendViewModel(Authentication, Avatars, NavigationService, rf)));
                    first = false;
                }
            }            
           return users;
        }

        void TryLogStat(int selectedTabIndex, bool initial = true)
        {
            if (this.loggedStatSinceArrived && initial)
            {
                return;
            }           
            if (selectedTabIndex == 1)
            {
                this.LogScreenView("Ranking - Team");
            }
            else
            {
                this.LogScreenView("Ranking - Connections");
            }
            loggedStatSinceArrived = true;
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);

            // Unsubscribing only on Back pairs with subscribing only on New navigation, so forward
            // navigation to another page keeps the subscription alive.
            if (parameters.GetNavigationMode() == NavigationMode.Back)
            {
                this.Messaging.Unsubscribe(this._followsChangedMessageToken);
            }

            // Cleared so the next arrival logs a screen view again.
            this.loggedStatSinceArrived = false;
        }

        async Task NavigateToAddFriends()
        {
            await this.NavigationService.NavigateAsync("AddFriendsPage");
        }

        async Task NavigateToEditProfile()
        {
            var navigationParams = new NavigationParameters();
            // The edit page receives the current user wrapped in a UserViewModel under the "user"
            // key, and opens inside its own NavigationPage.
            navigationParams.Add("user", new UserViewModel(this.Messaging, this.Visits, this.Authentication.CurrentUser));
            await this.NavigationService.NavigateAsync("NavigationPage/EditProfilePage", navigationParams);

        }

        public ICommand EditProfileClicked { get; }
        public ICommand AddFriendsClicked { get; }
        public ICommand RefreshFollowsCommand { get; }
        public ICommand RefreshClubCommand { get; }    
    }
}
