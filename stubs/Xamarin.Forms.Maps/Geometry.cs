// Stand-in for Position, Distance and MapSpan of Xamarin.Forms.Maps and, compiled again with BETTERMAPS, of Xamarin.Forms.BetterMaps: coordinates, lengths and the region a map shows.
using System;

#if !BETTERMAPS
namespace Xamarin.Forms.Maps
#else
namespace Xamarin.Forms.BetterMaps
#endif
{
    /// <summary>A point on the earth in degrees; latitude is clamped to [-90, 90], longitude wrapped into [-180, 180].</summary>
    public struct Position : IEquatable<Position>
    {
        public Position(double latitude, double longitude)
        {
            Latitude = Math.Min(Math.Max(latitude, -90d), 90d);
            var lng = longitude % 360d;
            if (lng > 180d) lng -= 360d;
            if (lng < -180d) lng += 360d;
            Longitude = lng;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        public bool Equals(Position other) => Latitude.Equals(other.Latitude) && Longitude.Equals(other.Longitude);

        public override bool Equals(object obj) => obj is Position other && Equals(other);

        public override int GetHashCode() => (Latitude.GetHashCode() * 397) ^ Longitude.GetHashCode();

        public static bool operator ==(Position left, Position right) => left.Equals(right);

        public static bool operator !=(Position left, Position right) => !left.Equals(right);

        public override string ToString() => FormattableString.Invariant($"({Latitude:0.#####}, {Longitude:0.#####})");
    }

    /// <summary>A length, kept in metres.</summary>
    public struct Distance
    {
        private const double MetersPerMile = 1609.344;

        public Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public double Kilometers => Meters / 1000d;

        public double Miles => Meters / MetersPerMile;

        public static Distance FromMeters(double meters) => new Distance(meters);

        public static Distance FromKilometers(double kilometers) => new Distance(kilometers * 1000d);

        public static Distance FromMiles(double miles) => new Distance(miles * MetersPerMile);
    }

    /// <summary>A region of a map: a centre and the degrees of latitude and longitude it spans.</summary>
    public sealed class MapSpan
    {
        private const double EarthRadiusKm = 6371d;

        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = Math.Min(Math.Max(latitudeDegrees, 0d), 90d);
            LongitudeDegrees = Math.Min(Math.Max(longitudeDegrees, 0d), 180d);
        }

        public Position Center { get; }

        public double LatitudeDegrees { get; }

        public double LongitudeDegrees { get; }

        /// <summary>Half the smaller side of the region.</summary>
        public Distance Radius
        {
            get
            {
                var latKm = LatitudeDegrees * Math.PI / 180d * EarthRadiusKm;
                var lngKm = LongitudeDegrees * Math.PI / 180d * EarthRadiusKm * Math.Cos(Center.Latitude * Math.PI / 180d);
                return Distance.FromKilometers(Math.Min(latKm, lngKm) / 2d);
            }
        }

        /// <summary>The region around <paramref name="center"/> that reaches <paramref name="radius"/> in every direction.</summary>
        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            var latDegrees = 2d * radius.Kilometers / EarthRadiusKm * 180d / Math.PI;
            var cos = Math.Cos(center.Latitude * Math.PI / 180d);
            var lngDegrees = cos > 1e-9 ? latDegrees / cos : 180d;
            return new MapSpan(center, latDegrees, lngDegrees);
        }

        public override string ToString() =>
            FormattableString.Invariant($"{Center} ±{LatitudeDegrees / 2d:0.###}° lat, ±{LongitudeDegrees / 2d:0.###}° lng");
    }
}
