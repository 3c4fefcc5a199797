/*
 * Builds a full-screen map of pins and a title for one navigation. OnNavigatedTo takes the pins
 * ready-made from a TitledMapViewModel, or loads a user's mapped visits from either a season
 * summary or the profile. It turns those visits into MapLocationViewModel items in Locations. It
 * then adds a new Map to the page's MapContainer through View, with one pin per item; the page
 * must have set View before that point.
 */
using RalteLix.Common.Models.Tx;
using RalteLix.Services.Interfaces;
using RalteLix.Utilities;
using RalteLix.ViewModels.Partials;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TinyMessenger;
using Xamarin.Forms;
using Xamarin.Forms.BetterMaps;

namespace RalteLix.ViewModels
{
    /// <summary>
    /// Full-screen map: the pins handed over as "mapinfo", or the grounds of a user ("userId"),
    /// of one season when "seasonStartYear" is given, titled with the distance travelled.
    /// </summary>
    public class MapDistanceViewModel : PrismBaseViewModel, IHasMapViewModel
    {
        /// <summary>
        /// Used only for the season summary; every other service comes from the base class.
        /// </summary>
        private readonly IAnalyticsService _analytics;

        public MapDistanceViewModel(IAnalyticsService analytics, IAnalyticsLoggingService analyticsLoggingService, INavigationService navigationService, IAuthenticationService authentication, IUserRegionService userRegions, IProfileService profiles, IAvatarService avatars, IClubDataService clubs, IVisitsService visits, ITinyMessengerHub messaging)
            : base(navigationService, analyticsLoggingService, authentication, userRegions, profiles, avatars, clubs, visits, messaging)
        {
            _analytics = analytics;
        }

        /// <summary>
        /// Set by the page. While it is null, the pins still load but no map is added.
        /// </summary>
        public IHasMap View { get; set; }

        public List<MapLocationViewModel> Locations { get; private set; } = new List<MapLocationViewModel>();

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // Only a fresh navigation builds the map. Coming back to this page would otherwise add
            // a second Map to the same container.
            if (parameters.GetNavigationMode() != NavigationMode.New)
            {
                return;
            }

            LogScreenView("Map");
            IsLoading = true;
            try
            {
                if (parameters.TryGetValue<TitledMapViewModel>("mapinfo", out var mapInfo) && mapInfo != null)
                {
                    Title = mapInfo.Title;
                    // A null list keeps the empty list from the field initialiser, so no map is
                    // added.
                    Locations = mapInfo.Locations?.ToList() ?? Locations;
                }
                else
                {
                    // Without a userId, the signed-in user's own grounds are shown.
                    var userId = parameters.ContainsKey("userId") ? parameters.GetValue<int>("userId") : Authentication.CurrentUser.Id;
                    IEnumerable<MapPoint> points;
                    if (parameters.ContainsKey("seasonStartYear"))
                    {
                        var start = parameters.GetValue<int>("seasonStartYear");
                        var season = await _analytics.SeasonSummary(userId, start, start + 1);
                        points = season.MappedVisits;
                        // The second year of the season keeps only its last two digits. Distances
                        // are whole miles, so 160934.4 meters shows as 100.
                        Title = $"{start}/{(start + 1) % 100}: {Miles(season.TotalDistanceTravelled)} miles";
                    }
                    else
                    {
                        var profile = await Profiles.UserProfileAsync(userId);
                        points = profile.MappedVisits;
                        Title = $"{Miles(profile.Distances.MatchesMetersTravelled)} miles to matches, {Miles(profile.Distances.GroundsMetersTravelled)} miles to grounds";
                    }

                    // A null point list gives no locations. A Type of "Current" gets the
                    // current-ground tint, and any other value gets the historic tint.
                    Locations = (points ?? Enumerable.Empty<MapPoint>()).Select(p => new MapLocationViewModel("", "",
                        p.Type == "Current" ? ColourConstants.CURRENT_GROUND_TINT : ColourConstants.HISTORIC_GROUND_TINT,
                        new Position(p.Lat, p.Long))).ToList();
                }

                if (Locations.Any() && View != null)
                {
                    // The map is centred on the last location with an 800-mile radius, so it opens
                    // there rather than fitted to all pins.
                    View.MapContainer.Children.Add(new Map(MapSpan.FromCenterAndRadius(Locations.Last().Position, Distance.FromMiles(800)))
                    {
                        ItemsSource = Locations,
                        ItemTemplate = new DataTemplate(() =>
                        {
                            var pin = new Pin();
                            // Each pin binds by property name to its Locations item, so renaming
                            // Description, Position or Colour leaves the pins unbound without an
                            // error.
                            pin.SetBinding(Pin.LabelProperty, "Description");
                            pin.SetBinding(Pin.PositionProperty, "Position");
                            pin.SetBinding(Pin.TintColorProperty, "Colour");
                            return pin;
                        })
                    });
                }
            }
            catch (Exception ex)
            {
                // Any load failure is reported and the page stays without a map; the finally block
                // still clears IsLoading.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Truncates toward zero: 1609.344 meters is one mile, so 3000 meters gives 1, not 2.
        /// </summary>
        private static int Miles(double meters) => (int)(meters / 1609.344);
    }
}
