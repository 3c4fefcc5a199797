/*
 * VisitBase is an empty abstract root shared by the visit shapes. VisitMappable carries a ground's
 * id and coordinates, while VisitSummary is a visit ready for display, with ground, club and
 * competition names. VisitSummary returns its owner through GetUserId and, like VisitCompact,
 * hashes by GroundId.
 */
using System;

namespace RalteLix.Common.Models.Tx
{
    public abstract class VisitBase
    {

    }

    public class VisitMappable : VisitBase
    {
        public int GroundId { get; set; }

        public double Lat { get; set; }

        public double Long { get; set; }
    }

    public class VisitSummary : VisitBase, IUserCentricEntity
    {
        public Guid Id { get; set; }

        public string BadgeUri { get; set; }

        public int GroundId { get; set; }

        public string GroundName { get; set; }

        public bool GroundIsActive { get; set; }

        public int ClubId { get; set; }

        public string ClubName { get; set; }

        public int UserId { get; set; }

        public DateTime Date { get; set; }

        public int VisitType { get; set; }

        public string ActivityId { get; set; }

        public string CompetitionName { get; set; }

        public int CompetitionSortOrder { get; set; }

        public bool HasMatches { get; set; }

        public int GetUserId()
        {
            return this.UserId;
        }

        public override int GetHashCode()
        {
            // Visits to the same ground get the same hash code, which VisitSummaryComparer relies
            // on when it groups summaries by ground.
            return this.GroundId;
        }
    }
}
