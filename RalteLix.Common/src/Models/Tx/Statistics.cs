/*
 * Statistics models. ClubUsers and GroundStat each pair a club or ground, by object and by id,
 * with a count, and DataPoint is a labelled integer. Viewed<T> pairs any item with a count.
 * UserSummaryStatistics holds one user's most-watched club, goals seen, match and club totals and
 * matches by year. SummaryStatistics holds overall totals along with the top clubs by supporters
 * and the top grounds by reviews.
 */
using System.Collections.Generic;

namespace RalteLix.Common.Models.Tx
{
    public class ClubUsers
    {
        public Club Club { get; set; }

        /// <summary>
        /// The id sits beside the Club object, so a count can be carried with only the id filled
        /// in.
        /// </summary>
        public int ClubId { get; set; }

        public int TotalUsers {get; set;}
    }

    public class GroundStat
    {
        public Ground Ground { get; set; }

        public int GroundId { get; set; }

        public int Total { get; set; }
    }

    public class DataPoint
    {
        public int Value { get; set; }

        public string Label { get; set; }
    }

    public class UserSummaryStatistics
    {
        public Club MostWatched { get; set; }

        public int TotalGoalsSeen { get; set; }

        public int TotalMatches { get; set; }

        public int TotalClubs { get; set; }

        public List<DataPoint> MatchesByYear { get; set; }
    }

    public class Viewed<T>
    {
        public T Item { get; set; }

        public int Count { get; set; }
    }

    public class SummaryStatistics
    {
        public int TotalGrounds { get; set; }

        public int TotalClubs { get; set; }

        public int TotalUsers { get; set; }

        public int TotalPremiumUsers { get; set; }

        public int TotalComments { get; set; }

        public int TotalMatches { get; set; }

        public int TotalVisitsLogs { get; set; }

        public int TotalClubsJoined { get; set; }

        public int TotalReviews { get; set; }

        public int TotalFavourites { get; set; }

        public List<ClubUsers> TopSupportedClubs { get; set; }

        public List<GroundStat> TopReviewedGrounds { get; set; }
    }
}
