/*
 * Runs the last step of sign-up. OnNavigatedTo takes the User passed under "user" and announces
 * TelephoneNumber. CreateAccountCommand then sends that user's details, the typed code, the
 * platform and the app version to the authentication service. The call runs on a worker thread,
 * and its outcome is applied back on the main thread: either navigation to RegisterSuccessPage or
 * an error message. IsBusy is raised for the whole attempt and cleared on every path, including
 * failures sent to crash tracking. OnNavigatedTo must run before the command, because
 * CreateAccount reads User.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;
using Prism.Navigation;
using RalteLix.Common.Authentication;
using RalteLix.Common.Models.Tx;
using RalteLix.Services.Interfaces;
using TinyMessenger;
using Xamarin.Essentials;
using Xamarin.Forms;
using Microsoft.AppCenter.Crashes;

namespace RalteLix.ViewModels.Onboarding
{
    /// <summary>
    /// Last registration step: checks the code sent by SMS for the details typed on the register
    /// page (passed as "user"). A match creates the account, signs the user in and opens the
    /// success page.
    /// </summary>
    public class RegisterConfirmViewModel : PrismBaseViewModel
    {
        public RegisterConfirmViewModel(IAnalyticsLoggingService analyticsLoggingService,
            INavigationService navigationService,
                                        IAuthenticationService authentication,
                                        IUserRegionService userRegions,
                                        IProfileService profiles,
                                        IAvatarService avatars,
                                        IClubDataService clubs,
                                        IVisitsService visits,
                                        ITinyMessengerHub messaging) : base(navigationService, analyticsLoggingService, authentication, userRegions, profiles, avatars, clubs, visits, messaging)
        {
            CreateAccountCommand = new AsyncCommand(CreateAccount);
        }

        /// <summary>
        /// The code went by SMS here; the email variant overrides this.
        /// </summary>
        protected virtual bool VerifyByEmail => false;

        public User User { get; private set; }

        /// <summary>
        /// Derived from User, so it has no change notification of its own; OnNavigatedTo raises it
        /// after User is set.
        /// </summary>
        public string TelephoneNumber => User?.TelephoneNumber;

        private string _authorisationCode;
        public string AuthorisationCode { get => _authorisationCode; set => SetProperty(ref _authorisationCode, value); }

        private bool _showErrorMessage;
        public bool ShowErrorMessage { get => _showErrorMessage; set => SetProperty(ref _showErrorMessage, value); }

        private string _errorMessage;
        public string ErrorMessage { get => _errorMessage; set => SetProperty(ref _errorMessage, value); }

        public ICommand CreateAccountCommand { get; private set; }

        private async Task CreateAccount()
        {
            IsBusy = true;
            // The previous attempt's error is cleared before the new one starts, so a stale
            // message never shows beside the busy indicator.
            ErrorMessage = "";
            ShowErrorMessage = false;
            // The verification call runs on a worker thread; everything that touches bound
            // properties or navigation is marshalled back through BeginInvokeOnMainThread.
            await Task.Run(async () =>
            {
                try
                {
                    // Any platform other than iOS is reported as Android. If no user came with the
                    // navigation, reading User here throws, and the outer catch clears IsBusy and
                    // tracks the error.
                    bool verified = await Authentication.VerifyRegistration(User.FullName, User.EmailAddress, User.TelephoneNumber, User.RegionCode, AuthorisationCode, VerifyByEmail, Device.RuntimePlatform == "iOS" ? ClientTypes.iOS : ClientTypes.Android, VersionTracking.CurrentVersion);

                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            if (verified)
                            {
                                await NavigationService.NavigateAsync("RegisterSuccessPage");
                            }
                            else
                            {
                                ErrorMessage = "That code was incorrect or has expired";
                                ShowErrorMessage = true;
                            }
                        }
                        catch (Exception e)
                        {
                            Crashes.TrackError(e);
                        }

                        // Cleared only after the navigation has been awaited or the error shown,
                        // whichever path ran.
                        IsBusy = false;
                    });
                }
                catch (Exception e)
                {
                    // Catches failures of the verification call itself; the inner handler only
                    // sees errors from navigation.
                    IsBusy = false;
                    Crashes.TrackError(e);
                }
            });
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // Only a User under "user" replaces the current one; a navigation without it leaves
            // User and TelephoneNumber as they were.
            if (parameters.TryGetValue("user", out User user))
            {
                User = user;
                RaisePropertyChanged(nameof(TelephoneNumber));
            }

            // VerifyByEmail picks the screen name, which tells the SMS and email variants apart.
            LogScreenView(VerifyByEmail ? "Register By Email - Verify" : "Register - Verify");
        }
    }
}
