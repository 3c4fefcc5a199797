using System.Threading.Tasks;
using Prism.Navigation;
using RalteLix.Services.Interfaces;
using TinyMessenger;

namespace RalteLix.ViewModels
{
    /// <summary>
    /// Signs the user out as soon as the page opens, then starts again at the intro screen.
    /// </summary>
    public class LogoutViewModel : PrismBaseViewModel
    {
        public LogoutViewModel(IAnalyticsLoggingService analyticsLoggingService,
            INavigationService navigationService,
                                        IAuthenticationService authentication,
                                        IUserRegionService userRegions,
                                        IProfileService profiles,
                                        IAvatarService avatars,
                                        IClubDataService clubs,
                                        IVisitsService visits,
                                        ITinyMessengerHub messaging) : base(navigationService, analyticsLoggingService, authentication, userRegions, profiles, avatars, clubs, visits, messaging)
        {
        }

        private async Task LogOut()
        {
            Authentication.LogOut();

            // Absolute, so the signed-in pages under this one are removed.
            await NavigationService.NavigateAsync("/IntroPage");
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            LogOut();
        }
    }
}
