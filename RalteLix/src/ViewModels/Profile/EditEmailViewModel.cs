/*
 * A screen model for changing the signed-in user's email address. LoginCommand clears any earlier
 * error and calls Login. Login sends EmailAddress to Authentication.ChangeEmail off the UI thread,
 * then moves back to the main thread to act on the result. On success it opens the verification
 * page. Otherwise it shows a message in ErrorMessage and sets ShowError. IsBusy is set when a
 * request starts and cleared on every path, so a bound busy indicator clears even when the request
 * fails.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using RalteLix.Common.Authentication;
using RalteLix.Common.Models.Tx;
using RalteLix.Services.Interfaces;
using RalteLix.ViewModels.Onboarding;
using Prism.Navigation;
using TinyMessenger;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace RalteLix.ViewModels.Profile
{
    public class EditEmailViewModel : PrismBaseViewModel
    {
        /// <summary>
        /// Both commands wrap the private handlers below in AsyncCommand, and the shared services
        /// are passed on to the base class.
        /// </summary>
        public EditEmailViewModel(IAnalyticsLoggingService analyticsLoggingService, INavigationService navigationService, IAuthenticationService authentication, IUserRegionService userRegions, IProfileService profiles, IAvatarService avatars, IClubDataService clubs, IVisitsService visits, ITinyMessengerHub messaging, IFeedService feedSvc)
            : base(navigationService, analyticsLoggingService, authentication, userRegions, profiles, avatars, clubs, visits, messaging)
        {
            LoginCommand = new AsyncCommand(LoginClicked);
            BackClickedCommand = new AsyncCommand(BackClicked);
        }

        private bool _showError;
        private string _errorMessage;
        private string _emailAddress;

        /// <summary>
        /// First tries a relative "../" navigation. It falls back to GoBackAsync only when that
        /// result reports no success, so the page is left either way.
        /// </summary>
        private async Task BackClicked()
        {
            var navsuccess = (await NavigationService.NavigateAsync("../")).Success;
            if (!navsuccess)
            {
                await NavigationService.GoBackAsync();
            }
        }


        public ICommand LoginCommand { get; }

       

        public bool ShowError
        {
            set => SetProperty(ref _showError, value);
            get => _showError;
        }

        public string ErrorMessage
        {
            set => SetProperty(ref _errorMessage, value);
            get => _errorMessage;
        }

        /// <summary>
        /// The value is sent unchanged to ChangeEmail. This class does no local format checking.
        /// </summary>
        public string EmailAddress
        {
            set => SetProperty(ref _emailAddress, value);
            get => _emailAddress;
        }

        private async Task LoginClicked()
        {
            // The previous error is cleared before each attempt, so an old message never stays on
            // screen next to a new result.
            ErrorMessage = "";
            ShowError = false;
            await Login();
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            LogScreenView("Change Email");
        }

        /// <summary>
        /// Runs the request inside Task.Run and marshals the outcome with
        /// Device.BeginInvokeOnMainThread, which returns at once. The awaited task can therefore
        /// finish before the UI work runs, so the visible state is driven by IsBusy and not by this
        /// method's completion.
        /// </summary>
        private async Task Login()
        {
            IsBusy = true;
            await Task.Run(async () =>
            {
                try
                {
                    var response = await Authentication.ChangeEmail(EmailAddress);
                    // The bound properties and navigation must be touched on the main thread, so
                    // the response is handled in this queued callback.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            switch (response.Error)
                            {
                                // IsBusy is cleared before navigating, so the busy state does not
                                // stay set while the next page is shown. The verification page
                                // receives the address and LoginVerificationType.Email under the
                                // keys "emailAddress" and "type".
                                case AuthErrorReason.SUCCESS:
                                    var navpar = new NavigationParameters();
                                    navpar.Add("emailAddress", EmailAddress);
                                    navpar.Add("type", LoginVerificationType.Email);
                                    IsBusy = false;
                                    await NavigationService.NavigateAsync("EditContactFieldVerifyPage", navpar);
                                    return;
                                case AuthErrorReason.ERROR_RESERVED_USERNAME:
                                    ErrorMessage = "Email already in use";
                                    ShowError = true;
                                    IsBusy = false;
                                    return;
                                case AuthErrorReason.ERROR_BAD_EMAIL:
                                    ErrorMessage = "Invalid email address";
                                    ShowError = true;
                                    IsBusy = false;
                                    return;
                                // Any other reason, including ones added later, falls through to
                                // the generic message.
                                default:
                                    ErrorMessage = "Sorry, something broke that we weren't expecting. Please try again";
                                    ShowError = true;
                                    IsBusy = false;
                                    break;
                            }
                        }
                        catch (Exception e)
                        {
                            // Catches failures raised inside the main-thread callback, such as a
                            // failing navigation. These are reported to App Center Crashes and
                            // Analytics as well as shown to the user.
                            ErrorMessage = "Unexpected error. Please try again";
                            ShowError = true;
                            IsBusy = false;
                            Crashes.TrackError(e);
                            Analytics.TrackEvent("Saw unexpected login error");
                        }
                    });
                }
                catch (Exception)
                {
                    // Reached when ChangeEmail throws. This path only updates the UI and does not
                    // report to Crashes.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ErrorMessage = "Unexpected error. Please try again";
                        ShowError = true;
                        IsBusy = false;
                    });
                }
            });
        }
    }
}
