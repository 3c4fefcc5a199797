// Stand-in for Xamarin.Essentials' Geolocation and Location: the device stands at a fixed place (Manchester city centre unless RALTELIX_LAT/RALTELIX_LON say otherwise).
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
            Timestamp = DateTimeOffset.UtcNow;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public DateTimeOffset Timestamp { get; set; }

        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "Latitude: {0}, Longitude: {1}", Latitude, Longitude);
    }

    public enum GeolocationAccuracy
    {
        Default,
        Lowest,
        Low,
        Medium,
        High,
        Best
    }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
        {
            DesiredAccuracy = accuracy;
            Timeout = timeout;
        }

        public GeolocationAccuracy DesiredAccuracy { get; set; }
        public TimeSpan Timeout { get; set; }
    }

    public static class Geolocation
    {
        const double DefaultLatitude = 53.4808;   // Manchester city centre
        const double DefaultLongitude = -2.2426;

        /// <summary>
        /// Always gives a location in this stub, while Xamarin.Essentials gives null when the
        /// device holds no cached location.
        /// </summary>
        public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult(Current());

        public static Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken)
        {
            // The request's accuracy and timeout are ignored here and the answer is immediate,
            // unlike Xamarin.Essentials, which waits on the device.
            cancelToken.ThrowIfCancellationRequested();
            return Task.FromResult(Current());
        }

        static Location Current()
        {
            if (new Permissions.LocationWhenInUse().Status != PermissionStatus.Granted)
                throw new PermissionException("LocationWhenInUse permission was not granted: Denied");
            return new Location(Read("RALTELIX_LAT", DefaultLatitude), Read("RALTELIX_LON", DefaultLongitude));
        }

        static double Read(string variable, double fallback)
        {
            var text = Environment.GetEnvironmentVariable(variable);
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : fallback;
        }
    }
}
