/*
 * Backs a modal that exports a user's data to a spreadsheet and can be closed. OnNavigatedTo fixes
 * UserId on first navigation, taking it from a "userId" parameter or from the signed-in user.
 * ExportButtonClickedCommand then passes that id to the export service's ExportAllToXls. Load only
 * switches IsLoading on and back off through a main-thread hop.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using RalteLix.Common.Models.Tx;
using RalteLix.Services.Interfaces;
using RalteLix.ViewModels.Partials;
using Prism.Navigation;
using TinyMessenger;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace RalteLix.ViewModels.Modals
{
    public class ExportViewModel : PrismBaseViewModel
    {
        private IAnalyticsService _analytics;
        private IExportService _exporter;
        
        public ExportViewModel(IAnalyticsService analytics, IExportService exporter, IAnalyticsLoggingService analyticsLoggingService, INavigationService navigationService, IAuthenticationService authentication, IUserRegionService userRegions, IProfileService profiles, IAvatarService avatars, IClubDataService clubs, IVisitsService visits, ITinyMessengerHub messaging) : base(navigationService, analyticsLoggingService, authentication, userRegions, profiles, avatars, clubs, visits, messaging)
        {
            CloseButtonClickedCommand = new AsyncCommand(CloseDialog);
            ExportButtonClickedCommand = new AsyncCommand(ExportClicked);

            _analytics = analytics;
            _exporter = exporter;
        }
        private async Task ExportClicked()
        {
            // Uses whatever UserId holds at the time of the click; UserId is set only when the
            // page is first navigated to.
            await _exporter.ExportAllToXls(UserId);
        }

        private async Task CloseDialog()
        {
            var navigationParams = new NavigationParameters();
            await NavigationService.GoBackAsync(navigationParams);
        }
        
        public ICommand CloseButtonClickedCommand { get; }
        
        public ICommand ExportButtonClickedCommand { get; }
        
        /// <summary>
        /// Sets IsLoading, then clears it on the main thread from a background task; any exception
        /// there is reported to App Center Crashes and not rethrown.
        /// </summary>
        private async Task Load()
        {
            IsLoading = true;
            await Task.Run(async () =>
            {
                try
                {
                    await Device.InvokeOnMainThreadAsync(() =>
                    {
                        IsLoading = false;
                    });
                }
                catch (Exception e)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
                }
            });
        }
        
        public int UserId { get; set; }
                
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // Only a new navigation sets UserId and runs Load, so coming back to this page keeps
            // the earlier id.
            if (parameters.GetNavigationMode() == Prism.Navigation.NavigationMode.New)
            {
                if (parameters.ContainsKey("userId"))
                {
                    UserId = parameters.GetValue<int>("userId");
                }
                else
                {
                    // Without a userId parameter, the export targets the signed-in user.
                    UserId = Authentication.CurrentUser.Id;
                }
                
                // Load is started but not awaited, so the screen view below is logged straight
                // away.
                Load();
            }
            
            // Runs on every arrival at the page, including back navigation.
            LogScreenView("Export");
        }
    }

}
