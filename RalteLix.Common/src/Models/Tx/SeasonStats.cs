/*
 * Statistics for one season and club: match totals split into league, cup and friendly, monthly
 * match counts, the club's wins, losses, draws and goals, total goals seen, distance travelled,
 * review count and average, most-viewed clubs, mapped visits and photos.
 */
using System.Collections.Generic;

namespace RalteLix.Common.Models.Tx
{
    public class SeasonStats
    {
        public Season Season { get; set; }

        public int TotalMatches { get; set; }

        public int TotalLeagueMatches { get; set; }

        public int TotalCupMatches { get; set; }

        public int TotalFriendlyMatches { get; set; }

        /// <summary>
        /// A list of DataPoint entries, each a label with an integer value.
        /// </summary>
        public List<DataPoint> MatchesPerMonth { get; set; }

        public Club Club { get; set; }

        public int ClubWins { get; set; }

        public int ClubLosses { get; set; }

        public int ClubDraws { get; set; }

        public int ClubGoalsScored { get; set; }

        public int ClubGoalsConceded { get; set; }

        public int TotalGoalsSeen { get; set; }

        public double TotalDistanceTravelled { get; set; }

        public int TotalReviews { get; set; }

        public double AverageReview { get; set; }

        /// <summary>
        /// Clubs paired with a view count by Viewed&lt;Club&gt;, wrapped in ItemsSummary so they
        /// come with filters and a total.
        /// </summary>
        public ItemsSummary<Viewed<Club>> TopViewedClubs { get; set; }

        public IEnumerable<MapPoint> MappedVisits { get; set; }

        public IEnumerable<Photo> Photos { get; set; }
    }
}
