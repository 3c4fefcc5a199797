/*
 * An aggregated profile view of one user: follower, achievement, visit and match counts, travel
 * distances, mapped visits, achievement summaries, visit lists and reviews.
 */
using System.Collections.Generic;

namespace RalteLix.Common.Models.Tx
{
    public class Profile
    {
        public User UserDetails { get; set; }
        public int TotalFollowers { get; set; }
        public int TotalFollowing { get; set; }
        public int TotalAchievements { get; set; }
        public int TotalMatchVisits { get; set; }
        public int TotalTourVisits { get; set; }
        public int TotalMatches { get; set; }
        public DistanceSummary Distances { get; set; }
        public IEnumerable<MapPoint> MappedVisits { get; set; }
        public IEnumerable<AchievementSummary> Achievements { get; set; }
        public IEnumerable<VisitSummary> MatchVisits { get; set; }
        public IEnumerable<VisitSummary> ToursVisits { get; set; }
        /// <summary>
        /// Match entries as VisitInstance records, kept separate from MatchVisits, which are
        /// VisitSummary records.
        /// </summary>
        public IEnumerable<VisitInstance> Matches { get; set; }
        public ItemsSummary<Review> Reviews { get; set; }
        /// <summary>
        /// Raw double arrays, a different shape from the MappedVisits list of MapPoint.
        /// </summary>
        public IEnumerable<double[]> GroundsMappable { get; set; }
    }
}
