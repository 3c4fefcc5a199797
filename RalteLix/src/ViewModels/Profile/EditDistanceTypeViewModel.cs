/*
 * Lets the signed-in user choose miles or kilometers as their distance unit and save that choice.
 * When the page is navigated to, Load reads the current user's distance type into the two bound
 * flags IsMiles and IsKilometers. UpdateClickedCommand clears any earlier error and runs Save.
 * Save sends the choice through Authentication.ChangeDistanceType on a background task, then
 * returns to the main thread to either show an error or navigate back. IsBusy is raised during
 * loading and saving and lowered on every outcome of Save.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using RalteLix.Common.Models.Tx;
using RalteLix.Services.Interfaces;
using Prism.Navigation;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace RalteLix.ViewModels.Profile
{
    public class EditDistanceTypeViewModel : PrismBaseViewModel
    {
        private bool _showError;
        private string _errorMessage;
        /// <summary>
        /// Load sets these two flags as opposites, but Save reads only IsMiles.
        /// </summary>
        private bool _isKilometers;
        private bool _isMiles;

        public EditDistanceTypeViewModel(
            IAnalyticsLoggingService analyticsLoggingService,
            INavigationService navigationService, 
            IAuthenticationService authentication,
            IUserRegionService userRegions,
            IProfileService profiles,
            IAvatarService avatars,
            IClubDataService clubs,
            IVisitsService visits,
            TinyMessenger.ITinyMessengerHub messaging,
            IFeedService feedSvc) : base(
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
            // AsyncCommand wraps the async handlers so the view can bind to them as ordinary
            // ICommands.
            UpdateClickedCommand = new AsyncCommand(UpdateClicked);
            BackClickedCommand = new AsyncCommand(BackClicked);
        }

        private async Task BackClicked()
        {
            // The relative "../" route pops this page; if Prism reports no success, GoBackAsync is
            // tried instead.
            var popCheck = await NavigationService.NavigateAsync("../");
            if (!popCheck.Success)
            {
                await NavigationService.GoBackAsync();
            }
        }

        #region commands
        public ICommand UpdateClickedCommand { get; }
        #endregion commands

        public bool ShowError
        {
            get
            {
                return _showError;
            }
            set
            {
                SetProperty(ref _showError, value);
            }
        }

        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }
            set
            {
                SetProperty(ref _errorMessage, value);
            }
        }

        public bool IsKilometers
        {
            get
            {
                return _isKilometers;
            }
            set
            {
                SetProperty(ref _isKilometers, value);
            }
        }

        public bool IsMiles
        {
            get
            {
                return _isMiles;
            }
            set
            {
                SetProperty(ref _isMiles, value);
            }
        }

        private async Task UpdateClicked()
        {
            // Clearing the error first keeps an earlier failure message from showing while the new
            // attempt runs.
            ErrorMessage = "";
            ShowError = false;
            await Save();
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // Load contains no await, so the flags are already set when LogScreenView runs.
            Load();
            LogScreenView("Change Distance Type");
        }

        private async Task Load()
        {
            IsBusy = true;
            var user_distance_type = Authentication.CurrentUser.DistanceType;
            // Every value other than Miles counts as kilometers, so Kilometer gives IsMiles false
            // and IsKilometers true.
            IsMiles = user_distance_type == DistanceTypeEnum.Miles;
            IsKilometers = !IsMiles;
            IsBusy = false;
        }

        private async Task Save()
        {
            IsBusy = true;
            // The service call runs on the thread pool. The bound properties and navigation that
            // follow it are updated through BeginInvokeOnMainThread instead.
            await Task.Run(async () =>
            {

                try
                {
                    // Kilometer is saved unless IsMiles is true, including when neither flag is
                    // set.
                    var new_distance_type = DistanceTypeEnum.Kilometer;
                    if (IsMiles)
                    {
                        new_distance_type = DistanceTypeEnum.Miles;
                    }
                    var success = await Authentication.ChangeDistanceType(new_distance_type);
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            if (!success)
                            {
                                // On failure the page stays open so the user can retry. IsBusy is
                                // cleared before the early return.
                                ErrorMessage = "There was a problem saving your choice";
                                ShowError = true;
                                IsBusy = false;
                                return;
                            }
                            var navParams = new NavigationParameters();
                            // A success message is passed back to the previous page under the
                            // "refresh" key.
                            navParams.Add("refresh", "Your distance metric has successfully been updated");

                            // This uses the same pop-then-GoBackAsync fallback as BackClicked, but
                            // it carries the parameters along.
                            var popCheck = await NavigationService.NavigateAsync("../", navParams);
                            if (!popCheck.Success)
                            {
                                await NavigationService.GoBackAsync(navParams);
                            }
                            IsBusy = false;
                        }
                        catch (Exception ex)
                        {
                            // Exceptions thrown while navigating are shown to the user and also
                            // reported to App Center Crashes.
                            ErrorMessage = "Unexpected error. Please try again";
                            ShowError = true;
                            IsBusy = false;
                            Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                        }
                    });

                }
                catch (Exception)
                {
                    // This handles exceptions from ChangeDistanceType or from scheduling the
                    // main-thread work. The error is shown to the user but not reported to App
                    // Center.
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
