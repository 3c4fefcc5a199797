/*
 * Collects a name, email and telephone number for a new account, checks them locally, and
 * registers through the authentication service with the selected region code. CreateAccountCommand
 * runs IsValid first, and only if it passes does the registration call run off the main thread,
 * with the response handled on the main thread. Success moves to RegisterByEmailConfirmPage with a
 * User built from the form, while errors from the server are shown next to the telephone or email
 * field. Each field has a show flag and a message property that the view binds to.
 * LoginClickedCommand goes to email login instead.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using RalteLix.Common.Authentication;
using RalteLix.Common.Models.Tx;
using RalteLix.Services.Interfaces;
using RalteLix.Utilities.Validation;
using RalteLix.ViewModels.Partials;
using Prism.Navigation;
using TinyMessenger;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace RalteLix.ViewModels.Onboarding
{
    public class RegisterViewModel : BaseRegionSelectingViewModel
    {
        private string _fullName;
        public string FullName
        {
            get => _fullName;
            set => SetProperty(ref _fullName, value);
        }

        private string _emailAddress;
        public string EmailAddress
        {
            get => _emailAddress;
            set => SetProperty(ref _emailAddress, value);
        }

        private string _telephoneNumber;
        public string TelephoneNumber
        {
            get => _telephoneNumber;
            set => SetProperty(ref _telephoneNumber, value);
        }

        /// <summary>
        /// Each show flag is paired with the message property below it, and the code sets the
        /// message and the flag together.
        /// </summary>
        private bool _showErrorMessageFullName;
        public bool ShowErrorMessageFullName
        {
            get => _showErrorMessageFullName;
            set => SetProperty(ref _showErrorMessageFullName, value);
        }

        private string _errorMessageFullName;
        public string ErrorMessageFullName
        {
            get => _errorMessageFullName;
            set => SetProperty(ref _errorMessageFullName, value);
        }

        /// <summary>
        /// Telephone errors come only from the server response; IsValid does not check the number.
        /// </summary>
        private bool _showErrorMessageTelephone;
        public bool ShowErrorMessageTelephone
        {
            get => _showErrorMessageTelephone;
            set => SetProperty(ref _showErrorMessageTelephone, value);
        }

        private string _errorMessageTelephone;
        public string ErrorMessageTelephone
        {
            get => _errorMessageTelephone;
            set => SetProperty(ref _errorMessageTelephone, value);
        }

        private bool _showErrorMessageEmail;
        public bool ShowErrorMessageEmail
        {
            get => _showErrorMessageEmail;
            set => SetProperty(ref _showErrorMessageEmail, value);
        }

        private string _errorMessageEmail;
        public string ErrorMessageEmail
        {
            get => _errorMessageEmail;
            set => SetProperty(ref _errorMessageEmail, value);
        }
        

        public RegisterViewModel(
            IAnalyticsLoggingService analyticsLoggingService, 
            INavigationService navigationService, 
            IAuthenticationService authentication, 
            IUserRegionService userRegions, 
            IProfileService profiles, 
            IAvatarService avatars, 
            IClubDataService clubs, 
            IVisitsService visits, 
            ITinyMessengerHub messaging) : base(analyticsLoggingService, navigationService, authentication, userRegions, profiles, avatars, clubs, visits, messaging)
        {   
            CreateAccountCommand = new AsyncCommand(CreateAccountClicked);
            LoginClickedCommand = new AsyncCommand(LoginClicked);
        }

        public ICommand CreateAccountCommand { get; }
        public ICommand LoginClickedCommand { get; }

        private async Task LoginClicked()
        {
            // Sends an existing user to the email login page.
            await NavigationService.NavigateAsync("LoginByEmailPage");
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            
            LogScreenView("Register");
        }

        /// <summary>
        /// IsBusy is set before validation and cleared on three paths: in the else branch when the
        /// fields are invalid, on the main thread after a server response is handled, or on the
        /// main thread when the registration call throws.
        /// </summary>
        private async Task CreateAccountClicked()
        {
            // Only the telephone error is hidden here, because IsValid resets or sets the email
            // and name errors itself.
            IsBusy = true;
            ShowErrorMessageTelephone = false;

            // Invalid input skips the network call entirely.
            if (IsValid())
            {
                await Task.Run(async () =>
                {
                    try
                    {
                        Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Clicked create account");
                        
                        // Name, email, telephone and the selected region code are sent as entered,
                        // and the last argument is fixed to true.
                        var response = await Authentication.Register(FullName, EmailAddress, TelephoneNumber, SelectedUserRegion.Region.Code, true);
                        
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            try
                            {
                                if (response.Error == AuthErrorReason.NoError)
                                {
                                    var parameters = new NavigationParameters();
                                    // The confirm page gets a User built from the form fields, not
                                    // from the response.
                                    parameters.Add("user", new User
                                    {
                                        FullName = FullName,
                                        EmailAddress = EmailAddress,
                                        TelephoneNumber = TelephoneNumber,
                                        RegionCode = SelectedUserRegion.Region.Code
                                    });
                                   
                                    await NavigationService.NavigateAsync("RegisterByEmailConfirmPage", parameters);
                                }
                                
                                // These checks are separate ifs, but response.Error holds one
                                // value, so at most one of them applies. Example: EmailInUse shows
                                // the email message and leaves the telephone error hidden, since
                                // it was reset at the start.
                                if (response.Error == AuthErrorReason.InvalidTelephoneNumber)
                                {
                                    ShowErrorMessageTelephone = true;
                                    ErrorMessageTelephone = "Phone number is an incorrect format";
                                }

                                if (response.Error == AuthErrorReason.TelephoneNumberInUse)
                                {
                                    ShowErrorMessageTelephone = true;
                                    ErrorMessageTelephone = "Phone number in use - try logging in";
                                }
                                
                                if (response.Error == AuthErrorReason.InvalidEmail)
                                {
                                    ShowErrorMessageEmail = true;
                                    ErrorMessageEmail = "Invalid email format";
                                }

                                if (response.Error == AuthErrorReason.EmailInUse)
                                {
                                    ShowErrorMessageEmail = true;
                                    ErrorMessageEmail = "Email in use - try logging in";
                                }
                                
                                // This event is tracked for every response handled here, including
                                // NoError once navigation returns.
                                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Saw validation issue");
                                    
                                // On success, IsBusy is cleared only after the navigation call
                                // completes.
                                IsBusy = false;
                            }
                            catch (Exception e)
                            {
                                // Exceptions raised while handling the response, including from
                                // navigation, are reported to App Center Crashes and not rethrown.
                                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        // A failure in Register itself is reported, and IsBusy is cleared on the
                        // main thread so the form can be used again.
                        Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                        Device.BeginInvokeOnMainThread(() => IsBusy = false);
                    }
                });
            }
            else
            {
                IsBusy = false;
            }
        }

        private bool IsValid()
        {
            // Every check runs even after one fails, so all field errors appear together. Example:
            // an empty email with a filled name sets "Email address is required", hides the name
            // error and returns false.
            var valid = true;
            if (string.IsNullOrEmpty(EmailAddress))
            {
                ErrorMessageEmail = "Email address is required";
                ShowErrorMessageEmail = true;
                valid = false;
            }
            else
            {
                // The format is checked only for a non-empty address, so an empty one shows just
                // the required message.
                if (!Email.IsValid(EmailAddress))
                {
                    ErrorMessageEmail = "Incorrect email format";
                    ShowErrorMessageEmail = true;
                    valid = false;
                }
                else
                {
                    ShowErrorMessageEmail = false;
                }
            }

            if (string.IsNullOrEmpty(FullName))
            {
                ErrorMessageFullName = "Name is required";
                ShowErrorMessageFullName = true;
                valid = false;
            }
            else
            {
                ShowErrorMessageFullName = false;
            }

            return valid;
        }
    }
}
