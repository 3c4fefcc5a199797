/*
 * Offers a signed-out user three actions: open the email login page, open the registration page,
 * or show the privacy policy in the system browser through Xamarin.Essentials. Each command simply
 * awaits one navigation or browser call.
 */
using RalteLix.Services.Interfaces;
using Prism.Navigation;
using System.Threading.Tasks;
using System.Windows.Input;
using TinyMessenger;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;

namespace RalteLix.ViewModels
{
    /// <summary>
    /// First screen for a signed-out user: create an account, log in, or read the privacy policy.
    /// </summary>
    public class IntroViewModel : PrismBaseViewModel
    {
        private const string PrivacyPolicyUri = "https://raltelix.example/privacy";

        public IntroViewModel(IAnalyticsLoggingService analyticsLoggingService,
            INavigationService navigationService,
                                        IAuthenticationService authentication,
                                        IUserRegionService userRegions,
                                        IProfileService profiles,
                                        IAvatarService avatars,
                                        IClubDataService clubs,
                                        IVisitsService visits,
                                        ITinyMessengerHub messaging) : base(navigationService, analyticsLoggingService, authentication, userRegions, profiles, avatars, clubs, visits, messaging)
        {
            LoginClickedCommand = new AsyncCommand(LoginClicked);
            RegisterClickedCommand = new AsyncCommand(RegisterClicked);
            ViewPrivacyPolicyClickedCommand = new AsyncCommand(ViewPrivacyPolicyClicked);
            // Nothing loads on this screen, so the loading state is cleared as soon as the view
            // model is built.
            IsLoading = false;
        }

        public ICommand LoginClickedCommand { get; private set; }
        public ICommand RegisterClickedCommand { get; private set; }
        public ICommand ViewPrivacyPolicyClickedCommand { get; private set; }

        /// <summary>
        /// Get-only with fixed values, so a binding always reads false here and always reads an
        /// empty string from PaidLevel.
        /// </summary>
        public bool IsInDev { get; } = false;

        public string PaidLevel { get; } = string.Empty;

        private async Task LoginClicked()
        {
            await NavigationService.NavigateAsync("LoginByEmailPage");
        }

        private async Task RegisterClicked()
        {
            await NavigationService.NavigateAsync("RegisterPage");
        }

        private async Task ViewPrivacyPolicyClicked()
        {
            // Opens the policy page outside the app rather than through the page navigation stack.
            await Browser.OpenAsync(PrivacyPolicyUri);
        }
    }
}
