/*
 * Sends the verification email through the authentication service when the user taps the button
 * and records whether it went out. IsEmailSent takes the service's answer, so the view can switch
 * to its sent state once that answer is true.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;
using Prism.Navigation;
using RalteLix.Services.Interfaces;
using TinyMessenger;
using Microsoft.AppCenter.Crashes;

namespace RalteLix.ViewModels
{
    /// <summary>
    /// Asks the server to mail the signed-in user a verification email.
    /// </summary>
    public class VerifyEmailViewModel : PrismBaseViewModel
    {
        public VerifyEmailViewModel(IAnalyticsLoggingService analyticsLoggingService,
            INavigationService navigationService,
                                        IAuthenticationService authentication,
                                        IUserRegionService userRegions,
                                        IProfileService profiles,
                                        IAvatarService avatars,
                                        IClubDataService clubs,
                                        IVisitsService visits,
                                        ITinyMessengerHub messaging) : base(navigationService, analyticsLoggingService, authentication, userRegions, profiles, avatars, clubs, visits, messaging)
        {
            SendVerificationEmailClickedCommand = new AsyncCommand(SendVerificationEmailClicked);
        }

        public ICommand SendVerificationEmailClickedCommand { get; private set; }

        private bool _isEmailSent;
        public bool IsEmailSent { get => _isEmailSent; set => SetProperty(ref _isEmailSent, value); }

        private async Task SendVerificationEmailClicked()
        {
            try
            {
                // A false answer leaves IsEmailSent false, and tapping again sends another
                // request.
                IsEmailSent = await Authentication.SendVerificationEmail();
            }
            catch (Exception e)
            {
                // An exception is reported to App Center and leaves IsEmailSent as it was, with
                // nothing shown to the user from here.
                Crashes.TrackError(e);
            }
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // The screen view is logged on every arrival, not only on new navigations.
            LogScreenView("Verify Email");
        }
    }
}
