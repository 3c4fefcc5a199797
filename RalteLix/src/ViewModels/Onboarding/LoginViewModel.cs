/*
 * Handles phone sign-in for the typed number and the region in the base class's
 * SelectedUserRegion. LoginCommand clears the previous error and calls Login, which sends the
 * number and region code to Authentication.Login off the UI thread. The response is handled on the
 * main thread. Known errors become text in ErrorMessage with ShowError set, and no error navigates
 * to LoginConfirmPage with the number, region code and SMS type. IsBusy is cleared at the end of
 * every path.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.AppCenter.Crashes;
using Prism.Navigation;
using RalteLix.Common.Authentication;
using RalteLix.Common.Models.Tx;
using RalteLix.Services.Interfaces;
using RalteLix.ViewModels.Partials;
using TinyMessenger;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using Analytics = Microsoft.AppCenter.Analytics.Analytics;

namespace RalteLix.ViewModels.Onboarding
{
    /// <summary>
    /// Phone sign-in screen. It asks the server to text a code to the number in the selected
    /// region and, when the server accepts, moves on to the confirm page.
    /// </summary>
    public class LoginViewModel : BaseRegionSelectingViewModel
    {
        private bool _showError;
        private string _errorMessage;
        private string _telephoneNumber;

        public LoginViewModel(IAnalyticsLoggingService analyticsLoggingService,
            INavigationService navigationService,
                                        IAuthenticationService authentication,
                                        IUserRegionService userRegions,
                                        IProfileService profiles,
                                        IAvatarService avatars,
                                        IClubDataService clubs,
                                        IVisitsService visits,
                                        ITinyMessengerHub messaging) : base(analyticsLoggingService, navigationService, authentication, userRegions, profiles, avatars, clubs, visits, messaging)
        {
            // AsyncCommand awaits LoginClicked, so the whole request runs inside the command.
            LoginCommand = new AsyncCommand(LoginClicked);
        }

        public ICommand LoginCommand { get; private set; }

        private async Task LoginClicked()
        {
            // Any previous failure's message is hidden before each attempt, so only the latest
            // outcome shows.
            ErrorMessage = "";
            ShowError = false;

            await Login();
        }

        private async Task Login()
        {
            // Set before the request and cleared on every path: inside the main-thread block, or
            // in the outer catch.
            IsBusy = true;
            await Task.Run(async () =>
            {
                try
                {
                    // SelectedUserRegion must already be set; a null there throws and ends in the
                    // outer catch.
                    AuthenticationResponse response = await Authentication.Login(TelephoneNumber, SelectedUserRegion.Region.Code);

                    // Handling the response touches bound properties and navigation, so it is
                    // posted to the main thread. The Task.Run finishes as soon as it is posted.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            Analytics.TrackEvent("Clicked login");

                            // Each known failure reason gets its own message and analytics event;
                            // any reason not listed falls to default.
                            switch (response.Error)
                            {
                                case AuthErrorReason.TelephoneNumberNotFound:
                                    ErrorMessage = "Phone number not found";
                                    ShowError = true;
                                    Analytics.TrackEvent("Saw login validation error");
                                    break;

                                case AuthErrorReason.InvalidTelephoneNumber:
                                    ErrorMessage = "Phone number is an incorrect format";
                                    ShowError = true;
                                    Analytics.TrackEvent("Saw invalid number login validation error");
                                    break;

                                case AuthErrorReason.NoError:
                                    var parameters = new NavigationParameters();
                                    parameters.Add("telephoneNumber", TelephoneNumber);
                                    parameters.Add("regionCode", SelectedUserRegion.Region.Code);
                                    // The confirm page receives the same number and region code,
                                    // and learns that the code was sent by SMS.
                                    parameters.Add("type", LoginVerificationType.Sms);
                                    await NavigationService.NavigateAsync("LoginConfirmPage", parameters);
                                    break;

                                default:
                                    ErrorMessage = "Sorry, something broke that we weren't expecting. Please try again";
                                    ShowError = true;
                                    Analytics.TrackEvent("Saw unexpected login error");
                                    break;
                            }
                        }
                        catch (Exception e)
                        {
                            // A failure inside this block, such as a navigation error, is reported
                            // and shown, and IsBusy is still cleared below.
                            ErrorMessage = "Unexpected error. Please try again";
                            ShowError = true;
                            Crashes.TrackError(e);
                        }

                        IsBusy = false;
                    });
                }
                catch
                {
                    // Reached when Login itself throws, e.g. a number the phone parser cannot read.
                    ErrorMessage = "Unexpected error. Please try again";
                    ShowError = true;
                    IsBusy = false;
                }
            });
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            LogScreenView("Login By Telephone");
        }

        /// <summary>
        /// When true, the page shows ErrorMessage as the error text.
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

        public string TelephoneNumber
        {
            get => _telephoneNumber;
            set => SetProperty(ref _telephoneNumber, value);
        }
    }
}
