/*
 * Shows clubs near the device as map pins. Every navigation to the page calls LoadData without
 * awaiting it. LoadData takes the last known device location and asks the club data service for
 * nearby clubs on a worker thread. It then turns each club's current ground into a place pin on
 * the UI thread.
 */
using RalteLix.Services.Interfaces;
using RalteLix.ViewModels.Partials;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using INavigation = Prism.Navigation.INavigationService;

namespace RalteLix.ViewModels
{
    public class ClubsNearbyViewModel : PrismBaseViewModel
    {
        /// <summary>
        /// Pins bound to the map, one per club returned by the nearby query.
        /// </summary>
        private System.Collections.Generic.IEnumerable<Xamarin.Forms.Maps.Pin> _pins;

        public ClubsNearbyViewModel(
            IAnalyticsLoggingService analyticsLoggingService,
            INavigation navigationService,
            IAuthenticationService authentication,
            IUserRegionService userRegions,
            IProfileService profiles,
            IAvatarService avatars,
            IClubDataService clubs,
            IVisitsService visits,
            TinyMessenger.ITinyMessengerHub messaging,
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

        }

        public System.Collections.Generic.IEnumerable<Xamarin.Forms.Maps.Pin> Pins
        {
            get { return _pins; }
            set { SetProperty(ref _pins, value); }
        }

        public override void OnNavigatedTo(Prism.Navigation.INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // Runs on every navigation, new or back, so the pins reload each time the page is
            // shown.
            LoadData();
        }

        public async Task LoadData()
        {
            IsLoading = true;
            // The last known location comes from the platform's cache rather than a new fix, and
            // it can be null when none is stored.
            var location = await Geolocation.GetLastKnownLocationAsync();

            await Task.Run(async () =>
            {
                try
                {
                    var nearbyClubs = await Clubs.ClubsNearby(location);

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // The projection is lazy, so pins are built whenever Pins is enumerated,
                        // and built again on each enumeration.
                        Pins = nearbyClubs
                            .Select(c => new Xamarin.Forms.Maps.Pin
                            {
                                Label = c.CurrentGround.Name,
                                Type = Xamarin.Forms.Maps.PinType.Place,
                                Address = c.CurrentGround.Address,
                                Position = new Xamarin.Forms.Maps.Position(c.CurrentGround.Latitude, c.CurrentGround.Longitude)
                            });
                        IsLoading = false;
                    });
                }
                catch
                {
                    // On failure no pins are set and only the loading flag is cleared.
                    IsLoading = false;
                    return;
                }
            });
        }
    }
}
