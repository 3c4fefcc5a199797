/*
 * Drives the email sign-in screen. The login command clears any error on show, asks the
 * authentication service to start an email login for the entered address, and then branches on the
 * returned error reason. Known failure reasons set an error message and ShowError for the view.
 * Success passes the address and an Email verification type to the confirmation page. The service
 * call runs on a worker thread, and the result handling is queued back to the main thread, with
 * IsBusy kept true until a branch finishes. Two other commands navigate to the phone login page
 * and the registration page.
 */
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using RalteLix.Common.Authentication;
using RalteLix.Services.Interfaces;
using Prism.Navigation;
using System;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using Analytics = Microsoft.AppCenter.Analytics.Analytics;
using System.Windows.Input;
using TinyMessenger;

namespace RalteLix.ViewModels.Onboarding
{
    public class LoginByEmailViewModel : PrismBaseViewModel
    {
        /// <summary>
        /// These backing fields sit behind bindable properties, and each setter goes through
        /// SetProperty so the view is told about changes.
        /// </summary>
        private bool _showError;
        private string _errorMessage;
        private string _emailAddress;

        public LoginByEmailViewModel(IAnalyticsLoggingService analyticsLoggingService,
            INavigationService navigationService,
                                        IAuthenticationService authentication,
                                        IUserRegionService userRegions,
                                        IProfileService profiles,
                                        IAvatarService avatars,
                                        IClubDataService clubs,
                                        IVisitsService visits,
                                        ITinyMessengerHub messaging) : base(navigationService, analyticsLoggingService, authentication, userRegions, profiles, avatars, clubs, visits, messaging)
        {
            // Each command wraps an async method that AsyncCommand awaits when the view invokes
            // the command.
            LoginCommand = new AsyncCommand(LoginClicked);
            RegisterClickedCommand = new AsyncCommand(RegisterClicked);
            LoginByPhoneClickedCommand = new AsyncCommand(LoginByPhoneClicked);
        }

        private async Task LoginByPhoneClicked()
        {
            await NavigationService.NavigateAsync("LoginPage");
        }

        public ICommand LoginByPhoneClickedCommand { get; private set; }
        public ICommand RegisterClickedCommand { get; private set; }

        public ICommand LoginCommand { get; private set; }

        /// <summary>
        /// The error state is reset before each attempt so that a message from an earlier attempt
        /// is not on screen while the new request runs.
        /// </summary>
        private async Task LoginClicked()
        {
            ErrorMessage = "";
            ShowError = false;

            await Login();
        }

        private async Task Login()
        {
            IsBusy = true;
            // The authentication call runs on the thread pool. Awaiting this Task.Run waits only
            // for the call and for BeginInvokeOnMainThread to queue the handler, not for that
            // handler to finish.
            await Task.Run(async () =>
            {
                try
                {
                    AuthenticationResponse response = await Authentication.LoginByEmail(EmailAddress);

                    // Bindable properties and navigation are touched only from the main thread, so
                    // the response handling is queued there.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            Analytics.TrackEvent("Clicked login");

                            // Each failure branch sets its own message, clears IsBusy and returns.
                            // NotFound and WrongFormat get their own texts, and any reason not
                            // listed falls to the default message.
                            switch (response.Error)
                            {
                                case Common.Models.Tx.AuthErrorReason.NotFound:
                                    ErrorMessage = "Email address not found";
                                    ShowError = true;
                                    IsBusy = false;
                                    Analytics.TrackEvent("Saw unkown email login validation error");
                                    return;

                                case Common.Models.Tx.AuthErrorReason.WrongFormat:
                                    ErrorMessage = "Invalid email address";
                                    ShowError = true;
                                    IsBusy = false;
                                    Analytics.TrackEvent("Saw email login validation error");
                                    return;

                                // On success IsBusy is cleared only after navigation completes, so
                                // the busy state covers the page transition. The confirmation page
                                // reads emailAddress and type from these parameters.
                                case Common.Models.Tx.AuthErrorReason.None:

                                    var parameters = new NavigationParameters();
                                    parameters.Add("emailAddress", EmailAddress);
                                    parameters.Add("type", LoginVerificationType.Email);
                                    await NavigationService.NavigateAsync("LoginConfirmPage", parameters);
                                    IsBusy = false;
                                    break;

                                default:
                                    ErrorMessage = "Sorry, something broke that we weren't expecting. Please try again";
                                    ShowError = true;
                                    Analytics.TrackEvent("Saw unexpected login error");
                                    IsBusy = false;
                                    return;
                            }
                        }
                        catch (Exception e)
                        {
                            // This catches failures in the main-thread handling, such as
                            // navigation, then reports the exception and shows a generic message.
                            ErrorMessage = "Unexpected error. Please try again";
                            ShowError = true;
                            IsBusy = false;
                            Crashes.TrackError(e);
                            Analytics.TrackEvent("Saw unexpected login error");
                        }
                    });
                }
                catch
                {
                    // This is reached when the service call itself throws. Only the generic
                    // message is shown and busy is cleared; the exception is not reported.
                    ErrorMessage = "Unexpected error. Please try again";
                    ShowError = true;
                    IsBusy = false;
                }
            });
                    }

        /// <summary>
        /// A screen view is recorded on every navigation to this page, including returns from pages
        /// pushed on top of it.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            LogScreenView("Login By Email");
        }

        private async Task RegisterClicked()
        {
            await this.NavigationService.NavigateAsync("RegisterPage");
        }

        /// <summary>
        /// ShowError and ErrorMessage are set together in every failure branch and are cleared
        /// together before each attempt.
        /// </summary>
        public bool ShowError
        {
            get => _showError;
            set => SetProperty(ref _showError, value);
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set => SetProperty(ref _errorMessage, value);
        }

        public string EmailAddress
        {
            get => _emailAddress;
            set => SetProperty(ref _emailAddress, value);
        }
    }
}
