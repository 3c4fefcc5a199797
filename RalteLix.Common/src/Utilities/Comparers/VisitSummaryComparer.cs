/*
 * Treats two visit summaries as equal when they share an Id or a GroundId, and hashes by GroundId,
 * so Distinct keeps one summary per ground.
 */
using System.Collections.Generic;
using RalteLix.Common.Models.Tx;

namespace RalteLix.Common.Utilities.Comparers
{
    public class VisitSummaryComparer : EqualityComparer<VisitSummary>
    {
        public override bool Equals(VisitSummary x, VisitSummary y)
        {
            return x.Id == y.Id || x.GroundId == y.GroundId;
        }

        public override int GetHashCode(VisitSummary obj)
        {
            return obj is null ? 0 : obj.GroundId;
        }
    }
}
