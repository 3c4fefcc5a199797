/*
 * Lists the regions from UserRegions and returns the one tapped to the page that opened the
 * dialog. LoadRegionOptions fetches the regions off the UI thread. On the main thread it then
 * wraps each one in a UserRegionViewModel, subscribes to its Selected event and appends it. A
 * Selected event goes back with the sender under "selectedRegion"; the close command goes back
 * with no parameters.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;
using Prism.Navigation;
using RalteLix.Services.Interfaces;
using RalteLix.Utilities;
using RalteLix.ViewModels.Partials;
using TinyMessenger;
using Xamarin.Forms;
using Microsoft.AppCenter.Crashes;

namespace RalteLix.ViewModels.Onboarding
{
    /// <summary>
    /// Region picker dialog. It lists the regions a telephone number can belong to and hands the
    /// chosen one back to the page that opened it under "selectedRegion".
    /// </summary>
    public class RegionSelectionViewModel : PrismBaseViewModel, IHasCollectionViewModel
    {
        /// <summary>
        /// Starts empty and is only appended to, never cleared.
        /// </summary>
        private ObservableCollection<UserRegionViewModel> _regionOptions = new ObservableCollection<UserRegionViewModel>();

        public RegionSelectionViewModel(IAnalyticsLoggingService analyticsLoggingService,
            INavigationService navigationService,
                                        IAuthenticationService authentication,
                                        IUserRegionService userRegions,
                                        IProfileService profiles,
                                        IAvatarService avatars,
                                        IClubDataService clubs,
                                        IVisitsService visits,
                                        ITinyMessengerHub messaging) : base(navigationService, analyticsLoggingService, authentication, userRegions, profiles, avatars, clubs, visits, messaging)
        {
            CloseButtonClickedCommand = new AsyncCommand(CloseDialog);
        }

        /// <summary>
        /// Closing without a pick leaves the key out, so the opener keeps its region.
        /// </summary>
        private async Task CloseDialog()
        {
            await NavigationService.GoBackAsync();
        }

        public ObservableCollection<UserRegionViewModel> RegionOptions
        {
            get => _regionOptions;
            set => SetProperty(ref _regionOptions, value);
        }

        public ICommand CloseButtonClickedCommand { get; private set; }

        /// <summary>
        /// Set by the page through IHasCollectionViewModel; the code here does not read it.
        /// </summary>
        public IHasCollectionView View { get; set; }

        private async Task LoadRegionOptions()
        {
            IsLoading = true;
            await Task.Run(async () =>
            {
                try
                {
                    var regions = await UserRegions.UserRegions();

                    // Options are added on the main thread because the list is bound to the view.
                    await Device.InvokeOnMainThreadAsync(() =>
                    {
                        foreach (var region in regions)
                        {
                            var regionViewModel = new UserRegionViewModel(region);
                            // Each option raises Selected itself, and this handler is attached
                            // once per option.
                            regionViewModel.Selected += SelectionChanged;
                            RegionOptions.Add(regionViewModel);
                        }
                        IsLoading = false;
                    });
                }
                catch (Exception e)
                {
                    // Failures are only reported; the list stays as it was.
                    Crashes.TrackError(e);
                }
            });
        }

        /// <summary>
        /// Tapping a region picks it and closes the dialog at once.
        /// </summary>
        private async void SelectionChanged(object sender, UserRegionSelectedEventArgs e)
        {
            var navParams = new NavigationParameters();
            // The sender is the tapped option, so the opener receives the whole view model rather
            // than just a region code.
            navParams.Add("selectedRegion", (UserRegionViewModel)sender);

            await NavigationService.GoBackAsync(navParams);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // Loading only on a fresh navigation keeps the options from being appended a second
            // time.
            if (parameters.GetNavigationMode() == NavigationMode.New)
            {
                LoadRegionOptions();
            }

            LogScreenView("Select Region");
        }
    }
}
