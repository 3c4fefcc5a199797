/*
 * Checks the code sent to a new telephone number or email address during a contact change and,
 * when it matches, goes back two pages with a confirmation message. OnNavigatedTo fills
 * ContactPoint, RegionCode and VerificationMode from the navigation parameters and then calls
 * LoadData, which derives IsEmailVerification from the mode. LoginCommand runs Login, which
 * chooses the telephone or email verification call by mode and runs the check off the UI thread.
 * It posts each outcome (success, wrong code or exception) back to the main thread, where IsBusy
 * is cleared.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using RalteLix.Services.Interfaces;
using RalteLix.ViewModels.Onboarding;
using Prism.Navigation;
using TinyMessenger;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace RalteLix.ViewModels.Profile
{
    public class EditContactFieldVerifyViewModel : PrismBaseViewModel
    {
        private string _contactPoint;
        private bool _isEmailVerification;
        private bool _showError;
        private string _errorMessage;
        /// <summary>
        /// Defaults to Sms, so a navigation without a "type" parameter verifies a telephone number.
        /// </summary>
        private LoginVerificationType _verificationMode = LoginVerificationType.Sms;
        private string _verificationMessage;
        private string _authorisationCode;

        public EditContactFieldVerifyViewModel(
            IAnalyticsLoggingService analyticsLoggingService,
            INavigationService navigationService,
            IAuthenticationService authentication,
            IUserRegionService userRegions,
            IProfileService profiles,
            IAvatarService avatars,
            IClubDataService clubs,
            IVisitsService visits,
            ITinyMessengerHub messaging) : base(navigationService, analyticsLoggingService, authentication,
            userRegions, profiles, avatars, clubs, visits, messaging)
        {
            LoginCommand = new AsyncCommand(Login);

            BackClickedCommand = new AsyncCommand(BackClicked);
        }

        private async Task BackClicked()
        {
            var result = await NavigationService.NavigateAsync("../");
            if (!result.Success)
            {
                await NavigationService.GoBackAsync();
            }
        }

        public string ContactPoint
        {
            get => _contactPoint;
            set => SetProperty(ref _contactPoint, value);
        }

        public bool IsEmailVerification
        {
            get => _isEmailVerification;
            set => SetProperty(ref _isEmailVerification, value);
        }

        /// <summary>
        /// Plain property with no change notification; only the telephone verification call reads
        /// it.
        /// </summary>
        public string RegionCode { get; set; }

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

        public LoginVerificationType VerificationMode
        {
            get => _verificationMode;
            set => SetProperty(ref _verificationMode, value);
        }

        public string VerificationMessage
        {
            get => _verificationMessage;
            set => SetProperty(ref _verificationMessage, value);
        }

        /// <summary>
        /// Must run after VerificationMode is set, because IsEmailVerification is derived from it
        /// here once and is not updated if the mode changes later.
        /// </summary>
        public void LoadData()
        {
            IsLoading = true;

            IsEmailVerification = VerificationMode == LoginVerificationType.Email;

            IsLoading = false;
        }

        /// <summary>
        /// Clears any earlier error before the check so that a retry starts without a stale
        /// message. Any mode other than Sms is checked as an email. A true result navigates up two
        /// levels with a "refresh" message naming the changed field, falling back to
        /// ClearPopupStackAsync if that navigation fails. A false result shows the wrong-code
        /// message and keeps the user on the page.
        /// </summary>
        private async Task Login()
        {
            IsBusy = true;

            ErrorMessage = "";
            ShowError = false;

            await Task.Run(async () =>
            {
                try
                {
                    bool isCorrect;
                    if (VerificationMode == LoginVerificationType.Sms)
                    {
                        isCorrect = await Authentication.VerifyChangeTelephone(ContactPoint, RegionCode, AuthorisationCode);
                    }
                    else
                    {
                        isCorrect = await Authentication.VerifyChangeEmail(ContactPoint, AuthorisationCode);
                    }

                    if (isCorrect)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            try
                            {
                                var navParams = new NavigationParameters
                                {
                                    {"refresh", VerificationMode == LoginVerificationType.Email ? "Your email has successfully been updated" : "Telephone number has been changed"}
                                };

                                // Cleared before the navigation is awaited, so the busy state does
                                // not persist while it runs.
                                IsBusy = false;

                                var result = await NavigationService.NavigateAsync("../../", navParams);
                                if (!result.Success)
                                {
                                    await NavigationService.ClearPopupStackAsync();
                                }
                            }
                            catch (Exception ex)
                            {
                                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                                IsBusy = false;
                            }
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            IsBusy = false;
                            ErrorMessage = "The verification code you entered is incorrect";
                            ShowError = true;
                        });
                    }
                }
                catch (Exception ex)
                {
                    // Like the other branches, this path updates the bound state on the main
                    // thread and shows an error so the user can try again.
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        IsBusy = false;
                        ErrorMessage = "The code could not be checked. Please try again";
                        ShowError = true;
                    });
                }
            });
        }

        public ICommand LoginCommand { get; }

        public string AuthorisationCode
        {
            get => _authorisationCode;
            set => SetProperty(ref _authorisationCode, value);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Parameters are read in this order, so if both telephoneNumber and emailAddress are
            // passed, the email address ends up as ContactPoint.
            if (parameters.TryGetValue("telephoneNumber", out string number))
            {
                ContactPoint = number;
            }
            
            if (parameters.TryGetValue("regionCode", out string regionCode))
            {
                RegionCode = regionCode;
            }
            
            if (parameters.TryGetValue("emailAddress", out string email))
            {
                ContactPoint = email;
            }

            // When this parameter is absent, the Sms default stays in effect.
            if (parameters.TryGetValue("type", out LoginVerificationType type))
            {
                VerificationMode = type;
            }

            LoadData();
        }
    }
}
