/*
 * Pairs one achievement with a list of compact visits.
 */
using System.Collections.Generic;

namespace RalteLix.Common.Models.Tx
{
    public class AchievementStatus
    {
        public Achievement Achievement { get; set; }

        public List<VisitCompact> Visits { get; set; }
    }
}
