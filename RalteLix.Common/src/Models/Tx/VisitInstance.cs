/*
 * One attended match at a ground: the home and visiting clubs as ids and objects, the score,
 * notes, photos and competition type, linked to its parent visit by VisitId.
 */
using System;
using System.Collections.Generic;

namespace RalteLix.Common.Models.Tx
{
    public class VisitInstance
    {
        public Guid Id { get; set; }

        public int GroundId { get; set; }

        public Ground Ground { get; set; }

        public string ImageUri { get; set; }

        public int UserId { get; set; }

        public User User { get; set; }

        public DateTime Date { get; set; }

        /// <summary>
        /// ClubVisitingId is the away side and ClubHomeId the home side; HomeTeamGoals and
        /// AwayTeamGoals follow the same split.
        /// </summary>
        public int ClubVisitingId { get; set; }

        public Club ClubVisiting { get; set; }

        public int ClubHomeId { get; set; }

        public Club ClubHome { get; set; }

        public int HomeTeamGoals { get; set; }

        public int AwayTeamGoals { get; set; }

        public string Notes { get; set; }

        public string ActivityId { get; set; }

        public Guid VisitId { get; set; }

        public IEnumerable<Photo> Photos { get; set; }

        /// <summary>
        /// Defaults to League when it is not set.
        /// </summary>
        public CompetitionType CompetitionType { get; set; } = CompetitionType.League;
    }
}
