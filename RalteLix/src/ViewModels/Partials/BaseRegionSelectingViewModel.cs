/*
 * Keeps the region chosen for a telephone number across a round trip to a region picker. On a
 * fresh navigation it loads the region list in the background and picks the signed-in user's
 * region, falling back to the first in the list. On a return navigation it takes the region passed
 * back. PickRegionCommand only opens the picker page; the choice arrives through OnNavigatedTo.
 */
using RalteLix.Services.Interfaces;
using Prism.Navigation;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using TinyMessenger;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace RalteLix.ViewModels.Partials
{
    /// <summary>
    /// Base for screens that take a telephone number with its region. The region starts as the
    /// signed-in user's (or the first one offered) and is changed on RegionSelectionPage, which
    /// goes back with the picked UserRegionViewModel under "selectedRegion".
    /// </summary>
    public abstract class BaseRegionSelectingViewModel : PrismBaseViewModel
    {
        private UserRegionViewModel _selectedUserRegion;

        public BaseRegionSelectingViewModel(IAnalyticsLoggingService analyticsLoggingService,
                                            INavigationService navigationService,
                                            IAuthenticationService authentication,
                                            IUserRegionService userRegions,
                                            IProfileService profiles,
                                            IAvatarService avatars,
                                            IClubDataService clubs,
                                            IVisitsService visits,
                                            ITinyMessengerHub messaging)
                                          : base(navigationService, analyticsLoggingService, authentication, userRegions, profiles, avatars, clubs, visits, messaging)
        {
            PickRegionCommand = new AsyncCommand(PickRegionClicked);
        }

        public UserRegionViewModel SelectedUserRegion
        {
            get => _selectedUserRegion;
            set => SetProperty(ref _selectedUserRegion, value);
        }

        public ICommand PickRegionCommand { get; }

        private async Task PickRegionClicked()
        {
            await NavigationService.NavigateAsync("RegionSelectionPage");
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // Only a new navigation loads the default, so coming back from the picker never
            // overwrites a region the user just picked.
            if (parameters.GetNavigationMode() == NavigationMode.New)
            {
                LoadDefaultRegion();
            }
            else if (parameters.ContainsKey("selectedRegion"))
            {
                SelectedUserRegion = parameters.GetValue<UserRegionViewModel>("selectedRegion");
            }
        }

        private void LoadDefaultRegion()
        {
            // Not awaited: OnNavigatedTo returns before the region is known, and
            // SelectedUserRegion stays null until the callback runs.
            Task.Run(async () =>
            {
                var regions = await UserRegions.UserRegions();
                var userRegionCode = Authentication.CurrentUser?.RegionCode;
                // With no signed-in user the code is null and matches no region, so the first is
                // used. An empty list makes First throw inside the task, and SelectedUserRegion
                // stays null.
                var region = regions.FirstOrDefault(r => r.Code == userRegionCode) ?? regions.First();

                // Set on the main thread because the view binds to it.
                Device.BeginInvokeOnMainThread(() =>
                {
                    SelectedUserRegion = new UserRegionViewModel(region);
                });
            });
        }
    }
}
