/*
 * Two travel distances in meters, one for matches and one for grounds.
 */
namespace RalteLix.Common.Models.Tx
{
    public class DistanceSummary
    {
        public double MatchesMetersTravelled { get; set; }
        
        public double GroundsMetersTravelled { get; set; }
    }
}
