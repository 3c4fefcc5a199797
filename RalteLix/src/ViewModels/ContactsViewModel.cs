/*
 * Keeps two lists of ContactViewModel for the page: the phone contacts matched to members, and the
 * results of a member search. Each Friend from the contacts service is wrapped together with the
 * shared services, so each row can follow, invite or navigate by itself. Permission decides the
 * first state. With permission, the contacts load on arrival. Without it, the connect button shows
 * and loading stops until ConnectContactsCommand is granted permission and loads them.
 */
using RalteLix.Common.Models.Tx;
using RalteLix.Services.Interfaces;
using RalteLix.ViewModels.Partials;
using Prism.Navigation;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using TinyMessenger;
using Xamarin.CommunityToolkit.ObjectModel;

namespace RalteLix.ViewModels
{
    /// <summary>
    /// Finding friends: the phone's contacts matched to members (follow them, or invite the
    /// others by text message), and a search of all members by name. Until the contacts may be
    /// read, the page offers to connect to them.
    /// </summary>
    public class ContactsViewModel : PrismBaseViewModel
    {
        private readonly IContactsService ContactsSvc;
        private readonly IFollowsService FollowsSvc;
        private bool _showConnectButton;
        private bool _isRefreshing;
        private bool _displayResults;
        private string _searchTerm;
        private List<ContactViewModel> _contacts;
        private List<ContactViewModel> _contactResults;

        public ContactsViewModel(IAnalyticsLoggingService analyticsLogging,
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
            ContactsSvc = contacts;
            FollowsSvc = follows;

            ConnectContactsCommand = new AsyncCommand(ConnectContacts);
            // Pull-to-refresh passes forceRefresh true to the contacts service.
            RefreshFeedCommand = new AsyncCommand(() => LoadContacts(true));
            SearchCommand = new AsyncCommand(Search);
        }

        /// <summary>The page is always opened over another one, so it can go back and need not offer a skip.</summary>
        public bool ShowBackButton => true;

        public bool CanSkip => false;

        public bool ShowConnectButton { get => _showConnectButton; set => SetProperty(ref _showConnectButton, value); }

        public bool IsRefreshing { get => _isRefreshing; set => SetProperty(ref _isRefreshing, value); }

        public List<ContactViewModel> Contacts { get => _contacts; set => SetProperty(ref _contacts, value); }

        public string SearchTerm { get => _searchTerm; set => SetProperty(ref _searchTerm, value); }

        public List<ContactViewModel> ContactResults { get => _contactResults; set => SetProperty(ref _contactResults, value); }

        public bool DisplayResults { get => _displayResults; set => SetProperty(ref _displayResults, value); }

        public ICommand ConnectContactsCommand { get; }
        public ICommand RefreshFeedCommand { get; }
        public ICommand SearchCommand { get; }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // Only a new navigation loads; coming back to the page keeps the current lists and
            // logs no second screen view.
            if (parameters.GetNavigationMode() != NavigationMode.New)
            {
                return;
            }

            LogScreenView("Add friends");
            if (await ContactsSvc.CanAccessPhoneContacts())
            {
                await LoadContacts(false);
            }
            else
            {
                ShowConnectButton = true;
                // Cleared here because LoadContacts, which would otherwise clear it, does not run
                // on this path.
                IsLoading = false;
            }
        }

        /// <summary>Asks for the contacts permission; refused, the page keeps offering to connect.</summary>
        private async Task ConnectContacts()
        {
            if (await ContactsSvc.RequestAccessPhoneContacts())
            {
                // The button is hidden before loading starts, so it never shows next to the loaded
                // list.
                ShowConnectButton = false;
                await LoadContacts(false);
            }
        }

        private async Task LoadContacts(bool forceRefresh)
        {
            // A pull-to-refresh (forceRefresh true) leaves IsLoading false and relies on the
            // refresh spinner, while a first load shows the full loading state; both flags end
            // false once the contacts come back.
            IsLoading = !forceRefresh;
            var friends = await ContactsSvc.UserContacts(forceRefresh);
            Contacts = ToViewModels(friends);
            IsLoading = false;
            IsRefreshing = false;
        }

        private async Task Search()
        {
            // Always asks for the first 20 matches with forceRefresh true, and nothing here pages
            // further; SearchTerm is passed through as it is, even when empty or null.
            ContactResults = ToViewModels(await ContactsSvc.SearchContacts(true, SearchTerm, 0, 20));
            // Set after the results are assigned, so the results view appears already filled.
            DisplayResults = true;
        }

        private List<ContactViewModel> ToViewModels(List<Friend> friends)
        {
            // A null list from the service becomes an empty one, so Contacts and ContactResults
            // are never null after a load.
            return (friends ?? new List<Friend>())
                .Select(f => new ContactViewModel(ContactsSvc, Messaging, Authentication, Avatars, NavigationService, FollowsSvc, f))
                .ToList();
        }
    }
}
