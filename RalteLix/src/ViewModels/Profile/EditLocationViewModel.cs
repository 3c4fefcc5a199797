/*
 * Edits how the user's home location is defined. EditLocationViewModel fills Loader with a
 * LocationOptionsViewModel built from Authentication.CurrentUser and the current
 * location-permission status. The command handlers then change that same Result object in place.
 * Save reads it back, converts a coordinate choice into a MapPoint, calls ChangeHomeLocation and
 * navigates back with a "refresh" message. When the page is returned to with "refresh", it
 * reloads, publishes ProfileEditedMessage, shows a success toast and passes "refreshQuiet" on its
 * own way back.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using RalteLix.Common.Authentication;
using RalteLix.Common.Communication;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using RalteLix.Common.Models.Tx;
using RalteLix.Messages;
using RalteLix.Services.Interfaces;
using Prism.Commands;
using Prism.Navigation;
using Sharpnado.TaskLoaderView;
using DelegateCommand = Prism.Commands.DelegateCommand;
using PermissionStatus = Xamarin.Essentials.PermissionStatus;
using TinyMessenger;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.BetterMaps;
using Xamarin.Forms.Internals;

namespace RalteLix.ViewModels.Profile
{
    

    /// <summary>
    /// Bindable state for the location editor, held as Loader.Result and shared by every command of
    /// EditLocationViewModel.
    /// </summary>
    public class LocationOptionsViewModel : Prism.Mvvm.BindableBase
    {

        private HomeLocationTypeEnum _locationOption;
        private Position? _mapCenter;
        private MapSpan _mapView;
        private bool _showMap;
        private bool _hasLocationOrPermissions;
        private bool _hasPermissionsDenied;
        private double _mapRadius;
        private bool _hasLocationSet;
        private bool _hasClub;


        public HomeLocationTypeEnum LocationOption
        {
            get => _locationOption;
            set => SetProperty(ref _locationOption, value);
        }
        /// <summary>
        /// The setter keeps HasLocationSet in step: any non-null position sets it true, and null
        /// sets it false.
        /// </summary>
        public Position? MapCenter
        {
            get => _mapCenter;
            set
            {
                SetProperty(ref _mapCenter, value);
                HasLocationSet = value != null;
            }
        }

        public MapSpan MapView
        {
            get => _mapView;
            set => SetProperty(ref _mapView, value);
        }

        public bool ShowMap
        {
            get => _showMap;
            set => SetProperty(ref _showMap, value);
        }

        public bool HasLocationOrPermissions
        {
            get => _hasLocationOrPermissions;
            set => SetProperty(ref _hasLocationOrPermissions, value);
        }
        public bool HasPermissionsDenied
        {
            get => _hasPermissionsDenied;
            set => SetProperty(ref _hasPermissionsDenied, value);
        }

        public double MapRadius
        {
            get => _mapRadius;
            set => SetProperty(ref _mapRadius, value);
        }

        public bool HasLocationSet
        {
            get => _hasLocationSet;
            set => SetProperty(ref _hasLocationSet, value);
        }

        public bool HasClub
        {
            get => _hasClub;
            set => SetProperty(ref _hasClub, value);
        }
    }
    /// <summary>
    /// Each command handler writes to Loader.Result, so these handlers rely on Load having
    /// completed first.
    /// </summary>
    public class EditLocationViewModel : PrismBaseViewModel
    {
        private IErrorService _toast;
        public EditLocationViewModel(IErrorService toast, IAnalyticsLoggingService analyticsLoggingService, INavigationService navigationService, IAuthenticationService authentication, IUserRegionService userRegions, IProfileService profiles, IAvatarService avatars, IClubDataService clubs, IVisitsService visits, ITinyMessengerHub messaging, IFeedService feedSvc)
            : base(navigationService, analyticsLoggingService, authentication, userRegions, profiles, avatars, clubs, visits, messaging)
        {
            _toast = toast;
            UpdateClickedCommand = new AsyncCommand(UpdateClicked);
            BackClickedCommand = new AsyncCommand(BackClicked);
            UpdateLocationClickedCommand = new AsyncCommand(UpdateLocationClicked);
            RequestLocationPermissionsCommand = new AsyncCommand(RequestLocationPermissionClicked);
            EditClubClickedCommand = new AsyncCommand(EditClubClicked);
            // ShowLoader is set so the loading view appears before the first Load starts.
            Loader = new TaskLoaderNotifier<LocationOptionsViewModel>() {ShowLoader = true};
        }

        /// <summary>
        /// Grant sets the flags that allow location use. On refusal, the platform rationale check
        /// decides between two outcomes. If a rationale should be shown, the user can still be
        /// asked again, so the state is not marked denied. If not, HasPermissionsDenied is set.
        /// </summary>
        private async Task RequestLocationPermissionClicked()
        {
            var permstatus = await RequestLocationPermissions();
            if (permstatus == PermissionStatus.Granted)
            {
                Loader.Result.HasPermissionsDenied = false;
                Loader.Result.HasLocationOrPermissions = true;
            }
            else
            {
                if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(
                    Permission.LocationWhenInUse))
                {
                    Loader.Result.HasPermissionsDenied = false;
                    Loader.Result.HasLocationOrPermissions = false;
                }
                else
                {
                    Loader.Result.HasPermissionsDenied = true;
                    Loader.Result.HasLocationOrPermissions = false;
                }
            }
        }

        

        private async Task EditClubClicked()
        {
            var navparams = new NavigationParameters();
            // Tells EditClubPage, through this flag, not to update the location.
            navparams.Add("DoNotUpdateLocation", true);
            await NavigationService.NavigateAsync("EditClubPage", navparams);
        }

        /// <summary>
        /// Set after a child page returned with "refresh". BackClicked then passes "refreshQuiet"
        /// so the previous page also reloads.
        /// </summary>
        public bool RefreshOnBack { get; set; }

        private async Task UpdateLocationClicked()
        {
            // GetCurrentLocation returns null on any failure, so a missing fix leaves the current
            // choice unchanged without a message.
            var loc = await GetCurrentLocation();
            if (loc == null)
            {
                return;
            }

            var pos = new Position(loc.Latitude, loc.Longitude);
            // Uses a one-mile radius, the same span that Load uses for a saved home location.
            var mapspan = MapSpan.FromCenterAndRadius(pos, Distance.FromMiles(1));
            Loader.Result.LocationOption = HomeLocationTypeEnum.Coordinates;
            // Assigning MapCenter also sets HasLocationSet to true through its setter.
            Loader.Result.MapCenter = pos;
            Loader.Result.MapView = mapspan;
            Loader.Result.ShowMap = true;
        }

        /// <summary>
        /// Uses the same "../" then GoBackAsync fallback as elsewhere, carrying "refreshQuiet" only
        /// when RefreshOnBack is set.
        /// </summary>
        private async Task BackClicked()
        {
            var np = new NavigationParameters();

            if (RefreshOnBack)
            {
                np.Add("refreshQuiet","true");
            }

            var navsuccess = (await NavigationService.NavigateAsync("../", np)).Success;
            if (!navsuccess)
            {
                await NavigationService.GoBackAsync(np);
            }
        }

        public ICommand UpdateClickedCommand { get; }
        public ICommand EditClubClickedCommand { get; }

        private bool _showError;
        private string _errorMessage;
        private Xamarin.Forms.Maps.Map _map;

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
        
        public ICommand UpdateLocationClickedCommand { get; }
        public AsyncCommand RequestLocationPermissionsCommand { get; }
        public TaskLoaderNotifier<LocationOptionsViewModel> Loader { get; }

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
            LogScreenView("Change Location Type");

            // On back navigation, it reloads only when the returning page sent a "refresh" value.
            // That value doubles as the toast text. Other back navigations keep the current state.
            if (parameters.GetNavigationMode() == NavigationMode.Back)
            {
                if (parameters.ContainsKey("refresh"))
                {
                    Loader.Load(_ => Load());
                    RefreshOnBack = true;
                    // The returned Task is not awaited, so the toast and reload go ahead without
                    // waiting for subscribers.
                    Messaging.PublishAsync(new ProfileEditedMessage());
                    _toast.RaiseSuccess(parameters.GetValue<string>("refresh"));
                }
            }
            else if (!Loader.IsRunningOrSuccessfullyCompleted)
            {
                Loader.Load(_ => Load());
            }
        }

        /// <summary>
        /// Builds a fresh options object from the current user. For example, with no saved home
        /// location and a permission status of Denied, ShowMap and HasLocationOrPermissions are
        /// both false. HasPermissionsDenied always starts false and is changed only by the
        /// permission request handler.
        /// </summary>
        private async Task<LocationOptionsViewModel> Load()
        {
            var optionsVm = new LocationOptionsViewModel();

            optionsVm.LocationOption = Authentication.CurrentUser.HomeLocationType;
            optionsVm.HasClub = (Authentication.CurrentUser.Club != null);
            if (Authentication.CurrentUser.HomeLocation != null)
            {
                optionsVm.MapCenter = new Position(Authentication.CurrentUser.HomeLocation.Lat,
                    Authentication.CurrentUser.HomeLocation.Long);
                optionsVm.MapView =
                    MapSpan.FromCenterAndRadius(optionsVm.MapCenter.Value, Distance.FromMiles(1));
                optionsVm.ShowMap = true;
            }
            else
            {
                optionsVm.ShowMap = false;
            }

            var locPermission = await HasLocationPermissions();
            optionsVm.HasLocationOrPermissions = (Authentication.CurrentUser.HomeLocation != null ||
                                                locPermission == PermissionStatus.Granted);
            optionsVm.HasPermissionsDenied = false;

            return optionsVm;
        }

        private async Task<PermissionStatus> HasLocationPermissions()
        {
            // Checks the status only, without prompting. The prompt is shown only by
            // RequestLocationPermissions.
            return await Xamarin.Essentials.Permissions.CheckStatusAsync<Xamarin.Essentials.Permissions.LocationWhenInUse>();
        }

        private async Task<PermissionStatus> RequestLocationPermissions()
        {
            return await Xamarin.Essentials.Permissions.RequestAsync<Xamarin.Essentials.Permissions.LocationWhenInUse>();
        }

        private bool UserHasPreviouslyDenied()
        {
            return Xamarin.Essentials.Permissions.ShouldShowRationale<Xamarin.Essentials.Permissions.LocationWhenInUse>();
        }

        private CancellationTokenSource cts;
        /// <summary>
        /// Asks for the best accuracy with a ten-second timeout. Every exception is swallowed and
        /// null is returned, and only permission errors are written to the console.
        /// </summary>
        private async Task<Location> GetCurrentLocation()
        {
            try
            {
                var request = new GeolocationRequest(GeolocationAccuracy.Best, TimeSpan.FromSeconds(10));
                cts = new CancellationTokenSource();
                return await Geolocation.GetLocationAsync(request, cts.Token);
            }
            catch (FeatureNotSupportedException)
            {
            }
            catch (FeatureNotEnabledException)
            {
            }
            catch (PermissionException pEx)
            {
                Console.WriteLine(pEx);
            }
            catch (Exception)
            {
            }

            return null;
        }


        /// <summary>
        /// Follows the same Task.Run and main-thread pattern as other edit screens. IsBusy is
        /// cleared on every path.
        /// </summary>
        private async Task Save()
        {
            IsBusy = true;
            await Task.Run(async () =>
            {
                try
                {
                    var model = Loader.Result;
                    MapPoint location = null;
                    // Only the Coordinates option sends a point; every other option sends a null
                    // location. With this option, MapCenter must have a value. Otherwise, reading
                    // Value throws, and the outer catch shows the generic error.
                    if (model.LocationOption == HomeLocationTypeEnum.Coordinates)
                    {
                        location = new MapPoint
                        {
                            Label = $"{model.MapCenter.Value.Latitude:#.000}, {model.MapCenter.Value.Longitude:#.000}",
                            Long = model.MapCenter.Value.Longitude,
                            Lat = model.MapCenter.Value.Latitude
                        };
                    }

                    var success = await Authentication.ChangeHomeLocation(model.LocationOption, location);
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            if (success)
                            {
                                var navPars = new NavigationParameters();
                                // The previous page reads this "refresh" value in the same way
                                // this class does in OnNavigatedTo, and shows it as a success
                                // toast.
                                navPars.Add("refresh", "Your location has successfully been updated");
                                var navSuccess = (await NavigationService.NavigateAsync("../", navPars)).Success;
                                if (!navSuccess)
                                {
                                    await NavigationService.GoBackAsync(navPars);
                                }

                                IsBusy = false;
                                return;
                            }

                            // A false result from ChangeHomeLocation shows a fixed message. The
                            // page stays open so the user can try again.
                            ErrorMessage = "There was a problem saving your choice";
                            ShowError = true;
                            IsBusy = false;
                        }
                        catch (Exception e)
                        {
                            // Exceptions raised during navigation on the main thread are reported
                            // to App Center Crashes as well as shown.
                            ErrorMessage = "Unexpected error. Please try again";
                            ShowError = true;
                            IsBusy = false;
                            Crashes.TrackError(e);
                        }
                    });
                }
                catch (Exception)
                {
                    // Reached when building the MapPoint or calling ChangeHomeLocation throws.
                    // This path only updates the UI.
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
