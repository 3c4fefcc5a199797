/*
 * Verifies a changed telephone number by sending the code the user entered together with the
 * number and region received as navigation parameters. Login calls the authentication service on a
 * background task and updates the UI on the main thread. On success it goes two pages back with a
 * refresh message. When the code is rejected it shows an error. On an exception it clears the busy
 * state and reports to Crashes.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using RalteLix.Common.Models.Tx;
using RalteLix.Messages;
using RalteLix.Services.Interfaces;
using RalteLix.Utilities;
using PhoneNumbers;
using Prism.Navigation;
using TinyMessenger;
using Xamarin.Forms;
using Microsoft.AppCenter.Crashes;
using Xamarin.CommunityToolkit.ObjectModel;

namespace RalteLix.ViewModels.Profile
{
    public class EditTelephoneVerifyViewModel : PrismBaseViewModel
    {
        private string _contactPoint;
        private bool _showError;
        private string _errorMessage;
        private string _verificationMessage;
        private string _authorisationCode;

        public EditTelephoneVerifyViewModel(
            IAnalyticsLoggingService analyticsLoggingService,
            INavigationService navigationService,
            IAuthenticationService authentication,
            IUserRegionService userRegions,
            IProfileService profiles,
            IAvatarService avatars,
            IClubDataService clubs,
            IVisitsService visits,
            ITinyMessengerHub messaging) : base(
            navigationService,
            analyticsLoggingService,
            authentication,
            userRegions,
            profiles,
            avatars,
            clubs,
            visits,
            messaging)
        {
            this.LoginCommand = new AsyncCommand(this.Login);
            this.BackClickedCommand = new AsyncCommand(this.BackClicked);
        }

        /// <summary>
        /// Tries relative navigation first and falls back to GoBackAsync when that reports failure.
        /// </summary>
        async Task BackClicked()
        {
            var navResult = await NavigationService.NavigateAsync("../");
            if (!navResult.Success)
            {
                await NavigationService.GoBackAsync();
            }
        }

        public string ContactPoint
        {
            get { return _contactPoint; }
            set { this.SetProperty(ref _contactPoint, value); }
        }

        /// <summary>
        /// Set only from navigation parameters and has no change notification. It is passed
        /// unchanged to the verify call.
        /// </summary>
        public string RegionCode { get; set; }

        public bool ShowError
        {
            get { return _showError; }
            set { this.SetProperty(ref _showError, value); }
        }
        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { this.SetProperty(ref _errorMessage, value); }
        }
        public string VerificationMessage
        {
            get { return _verificationMessage; }
            set { this.SetProperty(ref _verificationMessage, value); }
        }
        /// <summary>
        /// Sets IsLoading true and then at once false, so the loading state always ends off.
        /// </summary>
        public void LoadData()
        {
            IsLoading = true;
            IsLoading = false;
        }
        /// <summary>
        /// Resets the busy and error state before the call, so an earlier failure message is hidden
        /// during the new attempt. A false result means the service rejected the code. Each outcome
        /// clears IsBusy on the main thread.
        /// </summary>
        private async Task Login()
        {
            IsBusy = true;
            this.ErrorMessage = "";
            this.ShowError = false;

            await Task.Run(async () =>
            {
                try
                {
                    var success = await Authentication.VerifyChangeTelephone(ContactPoint, RegionCode, AuthorisationCode);

                    if (success)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            try
                            {
                                var navParams = new NavigationParameters
                                    {
                                        { "refresh", "Your number has successfully been updated" }
                                    };
                                // IsBusy is cleared before navigating, so the flag is already off
                                // if navigation throws.
                                IsBusy = false;
                                // The relative path pops two pages. On back navigation,
                                // EditProfileViewModel checks the refresh key to reload and show
                                // this text as a toast.
                                await NavigationService.NavigateAsync("../../", navParams);
                            }
                            catch (Exception e2)
                            {
                                Crashes.TrackError(e2);
                                IsBusy = false;
                            }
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
                    // Cleared on the main thread. No error text is shown, so a failed call
                    // only clears the busy state.
                    Device.BeginInvokeOnMainThread(() => IsBusy = false);
                    Crashes.TrackError(e);
                }
            });
        }

        public ICommand LoginCommand { get; }

        public string AuthorisationCode
        {
            get { return _authorisationCode; }
            set { this.SetProperty(ref _authorisationCode, value); }
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Each value is applied only when present as a string, so a missing parameter leaves
            // the property as it was.
            if (parameters.TryGetValue<string>("telephoneNumber", out string contactPoint))
            {
                ContactPoint = contactPoint;
            }
            if (parameters.TryGetValue<string>("regionCode", out string region))
            {
                RegionCode = region;
            }
            LoadData();
        }
    }
}
