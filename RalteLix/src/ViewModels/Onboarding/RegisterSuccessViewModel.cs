/*
 * A page that offers one way on: its command navigates to the team picker with the onboarding flag
 * set, and each arrival on the page logs a screen view under a fixed name.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;
using Prism.Navigation;
using RalteLix.Services.Interfaces;
using TinyMessenger;

namespace RalteLix.ViewModels.Onboarding
{
    /// <summary>
    /// Shown once a new account is verified and signed in; it leads on to the team picker.
    /// </summary>
    public class RegisterSuccessViewModel : PrismBaseViewModel
    {
        public RegisterSuccessViewModel(IAnalyticsLoggingService analyticsLoggingService,
            INavigationService navigationService,
                                        IAuthenticationService authentication,
                                        IUserRegionService userRegions,
                                        IProfileService profiles,
                                        IAvatarService avatars,
                                        IClubDataService clubs,
                                        IVisitsService visits,
                                        ITinyMessengerHub messaging) : base(navigationService, analyticsLoggingService, authentication, userRegions, profiles, avatars, clubs, visits, messaging)
        {
            // The command wraps GoToProfileClicked, so a tap awaits the navigation below.
            GoToProfile = new AsyncCommand(GoToProfileClicked);
        }

        public ICommand GoToProfile { get; private set; }

        /// <summary>
        /// The team picker, as onboarding; it goes on to the tabs.
        /// </summary>
        private async Task GoToProfileClicked()
        {
            // The path is relative, so the picker is pushed on top of this page. FindClubViewModel
            // reads "IsOnboarding" with GetValue<bool>, so the key must match exactly.
            await NavigationService.NavigateAsync("FindClubPage", new NavigationParameters {{"IsOnboarding", true}});
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // No navigation mode is checked, so returning here with Back logs the view again.
            LogScreenView("Register - Success");
        }
    }
}
