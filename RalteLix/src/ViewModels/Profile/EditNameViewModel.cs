/*
 * A screen model for changing the user's full name. The field is pre-filled from the current user,
 * and the command clears any earlier error before saving. Save calls Authentication.ChangeName off
 * the UI thread, then on the main thread either shows an error or navigates back with a "refresh"
 * success message for the previous page.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.AppCenter.Crashes;
using RalteLix.Services.Interfaces;
using Prism.Navigation;
using TinyMessenger;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace RalteLix.ViewModels.Profile
{
    public class EditNameViewModel : PrismBaseViewModel
    {
        public EditNameViewModel(IAnalyticsLoggingService analyticsLoggingService, INavigationService navigationService, IAuthenticationService authentication, IUserRegionService userRegions, IProfileService profiles, IAvatarService avatars, IClubDataService clubs, IVisitsService visits, ITinyMessengerHub messaging, IFeedService feedSvc)
            : base(navigationService, analyticsLoggingService, authentication, userRegions, profiles, avatars, clubs, visits, messaging)
        {
            UpdateClickedCommand = new AsyncCommand(UpdateClicked);
            BackClickedCommand = new AsyncCommand(BackClicked);
            // Pre-fills the editor with the current full name, so an unchanged save resends the
            // existing value.
            Name = authentication.CurrentUser.FullName;
        }

        private bool _showError;
        private string _errorMessage;
        private string _name;

        /// <summary>
        /// Tries "../" first and calls GoBackAsync only when that navigation reports failure.
        /// </summary>
        private async Task BackClicked()
        {
            var navsuccess = (await NavigationService.NavigateAsync("../")).Success;
            if (!navsuccess)
            {
                await NavigationService.GoBackAsync();
            }
        }

        public ICommand UpdateClickedCommand { get; }

       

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

        public string Name
        {
            set => SetProperty(ref _name, value);
            get => _name;
        }

        private async Task UpdateClicked()
        {
            // Clears the previous error before each save attempt.
            ErrorMessage = "";
            ShowError = false;
            await Save();
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            LogScreenView("Change Name");
        }

        /// <summary>
        /// The awaited Task.Run finishes once the result is queued to the main thread, not when
        /// navigation completes. IsBusy is the state that tracks the whole operation.
        /// </summary>
        private async Task Save()
        {
            IsBusy = true;
            await Task.Run(async () =>
            {
                try
                {
                    var success = await Authentication.ChangeName(Name);
                    Device.BeginInvokeOnMainThread( async () =>
                    {
                        try { 
                            // A false result from ChangeName is always shown as a format error.
                            // The page stays open for another try.
                            if (!success)
                            {
                                ErrorMessage = "Invalid name format";
                                ShowError = true;
                                IsBusy = false;
                                return;
                            }

                            var navParams = new NavigationParameters();
                            // The previous page receives this text under "refresh" and can show it
                            // as a success message.
                            navParams.Add("refresh", "Your name has successfully been updated");
                            var navSuccess = (await NavigationService.NavigateAsync("../", navParams)).Success;
                            if (!navSuccess)
                            {
                                await NavigationService.GoBackAsync(navParams);
                            }

                            IsBusy = false;
                        }
                        catch (Exception e)
                        {
                            // Catches failures during navigation on the main thread and reports
                            // them to App Center Crashes.
                            ErrorMessage = "Unexpected error. Please try again";
                            ShowError = true;
                            IsBusy = false;
                            Crashes.TrackError(e);
                        }
                    });
                }
                catch (Exception)
                {
                    // Reached when ChangeName throws. This path only updates the UI and does not
                    // report the exception.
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
