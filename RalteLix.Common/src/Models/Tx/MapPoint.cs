/*
 * A labelled longitude/latitude point whose Type defaults to "Current"; MapPointWrapper wraps a
 * single point.
 */
namespace RalteLix.Common.Models.Tx
{
    public class MapPoint
    {
        public double Long { get; set; }
        public double Lat { get; set; }
        public string Label { get; set; }
        public string Type { get; set; } = "Current";
    }

    public class MapPointWrapper
    {
        public MapPoint Point { get; set; }
    }
}
