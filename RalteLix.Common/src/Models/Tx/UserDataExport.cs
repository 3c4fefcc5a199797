/*
 * Export of a user's data at a point in time: matches, visits and reviews flattened to strings and
 * numbers. Entries carry team and ground names rather than ids or objects.
 */
using System;
using System.Collections.Generic;

namespace RalteLix.Common.Models.Tx
{
    public class UserDataExport
    {
        public int UserId { get; set; }

        public DateTime Exported { get; set; }

        public IEnumerable<MatchExport> Matches { get; set; }

        public IEnumerable<VisitExport> Visits { get; set; }

        public IEnumerable<ReviewExport> Reviews { get; set; }
    }

    public class MatchExport
    {
        public int HomeGoals { get; set; }

        public int AwayGoals { get; set; }

        public string HomeTeam { get; set; }

        public string AwayTeam { get; set; }

        /// <summary>
        /// Matches are the only export entries that carry a date.
        /// </summary>
        public DateTime MatchDate { get; set; }

        public string GroundName { get; set; }

        public string Description { get; set; }

        public string MatchType { get; set; }
    }

    public class VisitExport
    {
        public string GroundName { get; set; }

        public string VisitType { get; set; }
    }

    public class ReviewExport
    {
        public string GroundName { get; set; }

        public string Title { get; set; }

        public string Review { get; set; }

        /// <summary>
        /// Rating is a string here, unlike the Double on Review.
        /// </summary>
        public string Rating { get; set; }
    }
}
