/*
 * Backs a delete-account screen. Navigation supplies an optional reason, and the update command
 * asks the authentication service to delete the account on a background task, then moves to the
 * logout page if deletion succeeds. Busy and error properties are set on the main thread because
 * the view binds to them. Cancel navigates up two levels; back navigates up one, with a plain
 * go-back as fallback.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.AppCenter.Crashes;
using RalteLix.Models;
using RalteLix.Services.Interfaces;
using Prism.Common;
using Prism.Navigation;
using TinyMessenger;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using Task = System.Threading.Tasks.Task;

namespace RalteLix.ViewModels.Profile
{
    public class DeleteAccountViewModel : PrismBaseViewModel
    {
        public DeleteAccountViewModel(
            IAnalyticsLoggingService analyticsLoggingService,
            INavigationService navigationService,
            IAuthenticationService authentication,
            IUserRegionService userRegions,
            IProfileService profiles,
            IAvatarService avatars,
            IClubDataService clubs,
            IVisitsService visits,
            ITinyMessengerHub messaging,
            IFeedService feedSvc)
            : base(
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
            // Each command wraps one of the async handlers below, so the view can invoke them
            // without blocking.
            UpdateClickedCommand = new AsyncCommand(UpdateClicked);
            CancelClickedCommand = new AsyncCommand(CancelClicked);
            BackClickedCommand = new AsyncCommand(BackClicked);
        }

        private async Task CancelClicked()
        {
            // The relative "../../" path removes two pages from the navigation stack in one step.
            await NavigationService.NavigateAsync("../../");
        }

        private async Task BackClicked()
        {
            var result = await NavigationService.NavigateAsync("../");
            // If the relative navigation fails, GoBackAsync still gets the user off this page.
            if (!result.Success)
            {
                await NavigationService.GoBackAsync();
            }
        }

        public ICommand UpdateClickedCommand { get; }
        public ICommand CancelClickedCommand { get; }

        #region Error Handling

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

        #endregion

        #region Commands

        private async Task UpdateClicked()
        {
            // Clearing the previous error first means a retry starts with no stale message
            // showing.
            ErrorMessage = "";
            ShowError = false;

            await Save();
        }

        #endregion

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // A missing "reason" key leaves Reason as an empty string, which Save then replaces
            // with "No reason provided".
            Reason = parameters.ContainsKey("reason") ? parameters.GetValue<string>("reason") : "";

            LogScreenView("Delete account");
        }

        public string Reason { get; set; }

        private async Task Save()
        {
            // Every path through the work below sets IsBusy back to false, whether deletion
            // succeeds, returns false or throws.
            IsBusy = true;

            // The deletion call runs on the thread pool so the UI thread stays responsive while it
            // waits.
            await Task.Run(async () =>
            {
                try
                {
                    var reason = string.IsNullOrEmpty(Reason) ? "No reason provided" : Reason;
                    var result = await Authentication.DeleteAccount(reason);

                    // The result is handled on the main thread because it changes bound properties
                    // and navigates.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            // A false result only clears the busy flag; no error message is shown
                            // in that case.
                            if (!result)
                            {
                                IsBusy = false;      
                                return;
                            }
                            
                            await NavigationService.NavigateAsync("LogoutPage");
                            IsBusy = false;
                        }
                        catch (Exception e)
                        {
                            ErrorMessage = "Unexpected error. Please try again";
                            ShowError = true;
                            IsBusy = false;
                            // Only failures in this main-thread block are reported to AppCenter
                            // Crashes; the outer catch shows the message without reporting.
                            Crashes.TrackError(e);
                        }
                    });
                }
                catch (Exception)
                {
                    // Catches failures from DeleteAccount itself and shows the same generic
                    // message on the main thread.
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
