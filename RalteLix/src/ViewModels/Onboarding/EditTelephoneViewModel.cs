/*
 * Lets a signed-in user change their telephone number by submitting it with the selected region
 * code. LoginCommand clears any error on screen and calls the authentication service off the main
 * thread. The response is handled on the main thread: each error reason maps to a message and
 * ShowError, and success moves on to EditTelephoneVerifyPage with the number and region code.
 * IsBusy is set for the request and cleared on the error and success paths. BackClicked tries a
 * relative back navigation before falling back to GoBackAsync.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using RalteLix.Services.Interfaces;
using RalteLix.ViewModels.Partials;
using Prism.Navigation;
using TinyMessenger;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace RalteLix.ViewModels.Onboarding
{
    public class EditTelephoneViewModel : BaseRegionSelectingViewModel
    {
        /// <summary>
        /// ShowError and ErrorMessage are bound together: every error path sets both, and
        /// LoginClicked resets both before a new attempt.
        /// </summary>
        private bool _showError;
        public bool ShowError
        {
            get => _showError;
            set => SetProperty(ref _showError, value);
        }

        private string _errorMessage;
        public string ErrorMessage
        {
            get => _errorMessage;
            set => SetProperty(ref _errorMessage, value);
        }
        
        /// <summary>
        /// Holds the number as typed; it is sent unchanged, and format problems come back from the
        /// authentication call as an error reason or an exception.
        /// </summary>
        private string _telephoneNumber;
        
        public string TelephoneNumber
        {
            get => _telephoneNumber;
            set => SetProperty(ref _telephoneNumber, value);
        }
        
        public EditTelephoneViewModel(IAnalyticsLoggingService analyticsLoggingService, 
            INavigationService navigationService, 
            IAuthenticationService authentication, 
            IUserRegionService userRegions, 
            IProfileService profiles, 
            IAvatarService avatars, 
            IClubDataService clubs, 
            IVisitsService visits, 
            ITinyMessengerHub messaging) : base(analyticsLoggingService, navigationService, authentication, userRegions, profiles, avatars, clubs, visits, messaging)
        {
            LoginCommand = new AsyncCommand(LoginClicked);
            BackClickedCommand = new AsyncCommand(BackClicked);
        }
        
        private async Task BackClicked()
        {
            // Tries a relative navigation up one level first; if Prism reports that it did not
            // succeed, a plain GoBackAsync is used.
            var result = await NavigationService.NavigateAsync("../");

            if (!result.Success)
            {
                await NavigationService.GoBackAsync();
            }
        }

        public ICommand LoginCommand { get; }

        private async Task LoginClicked()
        {
            // Clearing first stops a message left from an earlier attempt from showing while the
            // new request runs.
            ErrorMessage = "";
            ShowError = false;
            await Login();
        }

        private async Task Login()
        {
            IsBusy = true;
            await Task.Run( async () =>
            {
                try
                {
                    
                    // SelectedUserRegion comes from the region-selecting base class; its region
                    // code is sent with the number and later passed on to the verify page.
                    var response = await Authentication.ChangeTelephone(TelephoneNumber, SelectedUserRegion.Region.Code);
                    // Bound properties and navigation are updated on the main thread once the
                    // response has arrived.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Clicked login");
                            // Constant case labels match by value, so the default placed before
                            // NoError only handles reasons not listed here.
                            switch (response.Error)
                            {
                                case Common.Models.Tx.AuthErrorReason.TelephoneNumberNotFound:
                                    ErrorMessage = "Phone number not found";
                                    ShowError = true;
                                    IsBusy = false;
                                    Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Saw login validation error");
                                    return;
                                case Common.Models.Tx.AuthErrorReason.InvalidTelephoneNumber:
                                    ErrorMessage = "Phone number is an incorrect format";
                                    ShowError = true;
                                    IsBusy = false;
                                    Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Saw invalid number login validation error");
                                    return;
                                case Common.Models.Tx.AuthErrorReason.TelephoneNumberInUse:
                                    ErrorMessage = "Phone number already in use";
                                    ShowError = true;
                                    IsBusy = false;
                                    Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Saw invalid number login validation error");
                                    return;
                                default:
                                    ErrorMessage = "Sorry, something broke that we weren't expecting. Please try again";
                                    ShowError = true;
                                    Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Saw unexpected login error");
                                    IsBusy = false;
                                    return;
                                case Common.Models.Tx.AuthErrorReason.NoError:
                                    var navParams = new NavigationParameters();
                                    // The verify page receives the same number and region code
                                    // that were submitted, under the keys telephoneNumber and
                                    // regionCode.
                                    navParams.Add("telephoneNumber",TelephoneNumber);
                                    navParams.Add("regionCode", SelectedUserRegion.Region.Code);
                                    IsBusy = false;
                                    await NavigationService.NavigateAsync("EditTelephoneVerifyPage", navParams);
                                    return;
                            }
                        }
                        catch (Exception e)
                        {
                            // Exceptions raised while handling the response, including from
                            // navigation, are reported to App Center Crashes and not rethrown.
                            Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
                        }
                    });
                    
                }
                catch (Exceptions.InvalidTelephoneNumberException)
                {
                    // ChangeTelephone throwing InvalidTelephoneNumberException gives the same
                    // message as the InvalidTelephoneNumber error reason.
                    ErrorMessage = "Phone number is an incorrect format";
                    ShowError = true;
                    IsBusy = false;
                }
                catch (Exception)
                {
                    // Any other exception from the call shows a generic retry message.
                    ErrorMessage = "Unexpected error. Please try again";
                    ShowError = true;
                    IsBusy = false;
                }
                
            });
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            
            LogScreenView("Change Telephone");
        }

        /// <summary>
        /// Navigates to RegisterPage.
        /// </summary>
        private void RegisterClicked()
        {
            NavigationService.NavigateAsync("RegisterPage");
        }
    }
}
