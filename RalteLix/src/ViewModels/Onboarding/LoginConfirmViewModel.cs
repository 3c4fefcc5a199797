/*
 * Backs the code-entry step of sign-in. Navigation parameters supply the contact point (a phone
 * number or an email address), an optional region code and the verification type. The login
 * command sends the entered authorisation code to the matching authentication call: SMS mode calls
 * VerifyLoginAttempt with the region code, and Email mode calls LoginVerificationByEmail without
 * it, both passing the client platform and app version. A true result logs a login event and
 * resets navigation to the tabbed main page, while a false result shows an incorrect-or-expired
 * message. The service call runs on a worker thread, and UI updates are queued to the main thread.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;
using Prism.Ioc;
using Prism.Navigation;
using RalteLix.Services.Interfaces;
using TinyMessenger;
using Analytics = Microsoft.AppCenter.Analytics.Analytics;
using RalteLix.Common.Authentication;
using Xamarin.Essentials;
using Xamarin.Forms;
using RalteLix.Common.Models.Tx;
using Microsoft.AppCenter.Crashes;

namespace RalteLix.ViewModels.Onboarding
{
    public class LoginConfirmViewModel : PrismBaseViewModel
    {
        public LoginConfirmViewModel(IAnalyticsLoggingService analyticsLoggingService,
            INavigationService navigationService,
                                        IAuthenticationService authentication,
                                        IUserRegionService userRegions,
                                        IProfileService profiles,
                                        IAvatarService avatars,
                                        IClubDataService clubs,
                                        IVisitsService visits,
                                        ITinyMessengerHub messaging) : base(navigationService, analyticsLoggingService, authentication, userRegions, profiles, avatars, clubs, visits, messaging)
        {
            LoginCommand = new AsyncCommand(Login);
        }

        private string _contactPoint;
        public string ContactPoint { get => _contactPoint; set => SetProperty(ref _contactPoint, value); }

        private bool _isEmailVerification;
        /// <summary>
        /// This value is derived from VerificationMode by LoadData. The VerificationMode setter
        /// does not keep it in step, so it changes only when LoadData runs.
        /// </summary>
        public bool IsEmailVerification { get => _isEmailVerification ; set => SetProperty(ref _isEmailVerification, value); }

        /// <summary>
        /// This is a plain property with no change notification, and only the SMS verification call
        /// uses it.
        /// </summary>
        public string RegionCode { get; set; }

        private bool _showError;
        public bool ShowError { get => _showError; set => SetProperty(ref _showError, value); }

        private string _errorMessage;
        public string ErrorMessage { get => _errorMessage; set => SetProperty(ref _errorMessage, value); }

        /// <summary>
        /// Because the default is Sms, a navigation without a type parameter verifies by SMS.
        /// </summary>
        private LoginVerificationType _verificationMode = LoginVerificationType.Sms;
        public LoginVerificationType VerificationMode { get => _verificationMode; set => SetProperty(ref _verificationMode, value); }

        private string _verificationMessage;
        public string VerificationMessage { get => _verificationMessage; set => SetProperty(ref _verificationMessage, value); }

        /// <summary>
        /// This must run after VerificationMode has been taken from the navigation parameters, and
        /// OnNavigatedTo calls it in that order.
        /// </summary>
        public void LoadData()
        {
            IsLoading = true;

            IsEmailVerification = VerificationMode == LoginVerificationType.Email;

            IsLoading = false;
        }

        private async Task Login()
        {
            // The old error is hidden and busy is set before the worker starts, so the view
            // updates at once.
            IsBusy = true;
            ErrorMessage = "";
            ShowError = false;
            await Task.Run(async () =>
            {
                try
                {
                    // Any runtime platform other than the string "iOS" is reported as Android.
                    bool passedAuthentication = VerificationMode == LoginVerificationType.Sms ? 

                       await Authentication.VerifyLoginAttempt(ContactPoint, RegionCode, AuthorisationCode, Device.RuntimePlatform == "iOS" ? ClientTypes.iOS : ClientTypes.Android, VersionTracking.CurrentVersion)
                       :
                       await Authentication.LoginVerificationByEmail(ContactPoint, AuthorisationCode, Device.RuntimePlatform == "iOS" ? ClientTypes.iOS : ClientTypes.Android, VersionTracking.CurrentVersion);

                    // The attempt is logged for both outcomes before branching, with verify_result
                    // set to valid or invalid.
                    AnalyticsLoggingService.LogEvent("raltelix_try_verify", new Dictionary<string, string>{
                        { "verify_result", passedAuthentication? "valid" : "invalid"}
                    });

                    if (passedAuthentication)
                    {

                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            try
                            {
                                AnalyticsLoggingService.LogEvent("login", new Dictionary<string, string>{
                        {"method", VerificationMode == LoginVerificationType.Sms ? "SMS" : "Email" }
                    });
                                // The leading slash makes Prism reset the navigation stack, so
                                // onboarding pages are not left behind. Each createTab adds a tab
                                // to MainPage, and the NavigationPage| prefix wraps that tab's
                                // page in its own navigation page.
                                await NavigationService.NavigateAsync("/MainPage?createTab=ProfilePage&createTab=NavigationPage|AddGroundsPage&createTab=NavigationPage|AddMatchPage&createTab=RankingPage&createTab=FeedPage");
                            }
                            catch (Exception e)
                            {
                                // Navigation failures are reported but not shown to the user.
                                // IsBusy is cleared just below in either case.
                                Crashes.TrackError(e);
                            }

                            IsBusy = false;
                        });
                    }
                    else
                    {                        
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            IsBusy = false;
                            ErrorMessage = "That code was incorrect or has expired";
                            ShowError = true;
                        });
                    }
                }
                catch (Exception e)
                {
                    // Exceptions from the verification call clear busy and are reported, but no
                    // error message is shown.
                    IsBusy = false;
                    Crashes.TrackError(e);
                }
            });
        }

        public ICommand LoginCommand { get; private set; }

        private string _authorisationCode;

        public string AuthorisationCode { get => _authorisationCode; set => SetProperty(ref _authorisationCode, value); }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // If both telephoneNumber and emailAddress are present, the email address wins because
            // it is applied last.
            if (parameters.TryGetValue("telephoneNumber", out string telephoneNumber))
            {
                ContactPoint = telephoneNumber;
            }

            if (parameters.TryGetValue("regionCode", out string regionCode))
            {
                RegionCode = regionCode;
            }

            if (parameters.TryGetValue("emailAddress", out string emailAddress))
            {
                ContactPoint = emailAddress;
            }

            // When no usable type entry is found, the Sms default stays.
            if (parameters.TryGetValue("type", out LoginVerificationType type))
            {
                VerificationMode = type;
            }

            LoadData();

            // Any mode other than Sms is logged as the email verify screen.
            if (VerificationMode == LoginVerificationType.Sms)
            {
                LogScreenView("Login By Telephone - Verify");
            }
            else
            {
                LogScreenView("Login By Email - Verify");
            }
        }
    }
}
