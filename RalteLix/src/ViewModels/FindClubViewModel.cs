using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using RalteLix.Messages;
using RalteLix.Services.Interfaces;
using RalteLix.ViewModels.Partials;
using Prism.Navigation;
using TinyMessenger;
using Xamarin.CommunityToolkit.ObjectModel;

namespace RalteLix.ViewModels
{
    /// <summary>
    /// View model for the team picker a new member meets after registering. Typing searches the
    /// clubs; a picked club is joined and saved, and a pick or Skip goes on to the tabs.
    /// </summary>
    public class FindClubViewModel : PrismBaseViewModel
    {
        private readonly TinyMessageSubscriptionToken _clubSelectedSubscriptionToken;

        private bool _displayResults;
        private bool _isOnboarding;
        private string _searchTerm;
        private List<ClubViewModel> _clubResults = new List<ClubViewModel>();

        public FindClubViewModel(
            IAnalyticsLoggingService analyticsLoggingService,
            INavigationService navigationService,
            IAuthenticationService authentication,
            IUserRegionService userRegions,
            IProfileService profiles,
            IAvatarService avatars,
            IClubDataService clubs,
            IVisitsService visits,
            ITinyMessengerHub messaging) : base(navigationService, analyticsLoggingService, authentication,
            userRegions, profiles, avatars, clubs, visits, messaging)
        {
            // Joined as EditClubViewModel.UpdateClub joins, then on to the tabs.
            _clubSelectedSubscriptionToken = Messaging.Subscribe<ClubSelectedMessage>(async message => {
                await Authentication.JoinClub(((ClubViewModel)message.Sender).Id);
                await Authentication.SaveUser();
                await GoToTabs();
            });

            SkipClickedCommand = new AsyncCommand(GoToTabs);
        }

        /// <summary>
        /// Absolute, so Back cannot return to the registration pages.
        /// </summary>
        private async Task GoToTabs()
        {
            await NavigationService.NavigateAsync(App.APP_INITIALIZATION_URL);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            IsOnboarding = parameters.GetValue<bool>("IsOnboarding");
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            Messaging.Unsubscribe(_clubSelectedSubscriptionToken);
        }

        /// <summary>
        /// The page has no stopped-typing behaviour, so each change searches.
        /// </summary>
        private async void UpdateResults(string searchTerm)
        {
            var matches = await Clubs.Search(searchTerm);
            ClubResults = matches
                .Select(m => new ClubViewModel(Messaging, Visits, Authentication.CurrentUser.Id, m)).ToList();
            DisplayResults = true;
        }

        public string SearchTerm
        {
            get => _searchTerm;
            set
            {
                SetProperty(ref _searchTerm, value);
                UpdateResults(value);
            }
        }

        public List<ClubViewModel> ClubResults
        {
            get => _clubResults;
            set => SetProperty(ref _clubResults, value);
        }

        public bool DisplayResults
        {
            get => _displayResults;
            set => SetProperty(ref _displayResults, value);
        }

        public bool IsOnboarding
        {
            get => _isOnboarding;
            set => SetProperty(ref _isOnboarding, value);
        }

        public ICommand SkipClickedCommand { get; }
    }
}
