/*
 * A compact visit record keyed by ids. GetUserId returns UserId, and GetHashCode returns GroundId,
 * so visits to the same ground share a hash code; for example, two visits to ground 7 both hash to
 * 7.
 */
using System;

namespace RalteLix.Common.Models.Tx
{
    public class VisitCompact : VisitBase, IUserCentricEntity
    {
        public Guid Id { get; set; }

        public int GroundId { get; set; }

        [Obsolete("Club ID should not be expected on a compact visit in future updates")]
        public int ClubId { get; set; }

        public int UserId { get; set; }

        public DateTime Date { get; set; }

        public int VisitType { get; set; }

        public bool HasMatches { get; set; }

        public string ActivityId { get; set; }

        public int GetUserId()
        {
            return UserId;
        }

        public override int GetHashCode()
        {
            return GroundId;
        }
    }
}
