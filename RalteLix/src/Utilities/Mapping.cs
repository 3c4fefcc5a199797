/*
 * Geographic helpers for fitting a map to a set of points: they find a central point, the bounding
 * corners and a radius. GetRadius measures the haversine distance from a given middle, such as the
 * central point, to the farthest point. Points are constructed with longitude first.
 */
using GeoLibrary.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalteLix.Utilities
{
    public class Mapping
    {
        public static Point GetCentralGeoCoordinate(List<Point> geoCoordinates)
        {
            // A single point is its own centre, so the trigonometry is skipped.
            if (geoCoordinates.Count == 1)
            {
                return geoCoordinates.Single();
            }

            // Each point becomes a unit vector on the sphere, and averaging these vectors avoids
            // the errors that averaging raw degrees causes across the antimeridian.
            double x = 0, y = 0, z = 0;

            foreach (var geoCoordinate in geoCoordinates)
            {
                var latitude = geoCoordinate.Latitude * Math.PI / 180;
                var longitude = geoCoordinate.Longitude * Math.PI / 180;

                x += Math.Cos(latitude) * Math.Cos(longitude);
                y += Math.Cos(latitude) * Math.Sin(longitude);
                z += Math.Sin(latitude);
            }

            var total = geoCoordinates.Count;

            x /= total;
            y /= total;
            z /= total;

            // For example, points at longitude 0 and longitude 90 on latitude 0 give x 0.5, y 0.5
            // and z 0, so the centre is at longitude 45, latitude 0.
            var centralLongitude = Math.Atan2(y, x);
            var centralSquareRoot = Math.Sqrt(x * x + y * y);
            var centralLatitude = Math.Atan2(z, centralSquareRoot);

            return new Point(centralLongitude * 180 / Math.PI, centralLatitude * 180 / Math.PI);
        }

        public static (Point maxMidPoint, Point minMidPoint) GetGeoBounds(List<Point> geoCoordinates)
        {
            // Enumerable.Max and Min throw on an empty list. Each corner may combine coordinates
            // taken from different points.
            var maxMidPoint = new Point(
                geoCoordinates.Max(p => p.Longitude),
                geoCoordinates.Max(p => p.Latitude));

            var minMidPoint = new Point(geoCoordinates.Min(p => p.Longitude), geoCoordinates.Min(p => p.Latitude));

            return (maxMidPoint, minMidPoint);
        }

        public static double GetRadius(List<Point> geoCoordinates, Point middle)
        {
            // The search starts at 0, so an empty list gives a radius of 0.
            double largestDistanceSoFar = 0;
            foreach (var geoCoordinate in geoCoordinates)
            {
                var dist = DistanceBetween(geoCoordinate, middle);
                if (dist > largestDistanceSoFar)
                {
                    largestDistanceSoFar = dist;
                }
            }

            return largestDistanceSoFar;
        }

        public static double DistanceBetween(Point point1, Point point2) =>
            point1.HaversineDistanceTo(point2);
    }
}
