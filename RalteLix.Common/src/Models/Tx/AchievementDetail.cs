/*
 * Adds lists of grounds and compact visits to the shared achievement fields inherited from
 * AchievementBase.
 */
using System.Collections.Generic;

namespace RalteLix.Common.Models.Tx
{
    public class AchievementDetail : AchievementBase
    {
        public List<Ground> Grounds { get; set; }

        public List<VisitCompact> Visits { get; set; }
    }
}
