/*
 * AchievementBase holds the achievement fields shared by its subclasses, including the Required
 * and Achieved counts; AchievementSummary adds nothing and is the concrete type that can be
 * instantiated.
 */
using System;

namespace RalteLix.Common.Models.Tx
{
    public abstract class AchievementBase
    {
        public string Name { get; set; }

        public Guid Id { get; set; }

        public string BadgeUri { get; set; }

        public int Required { get; set; }

        public int Achieved { get; set; }

        public string Region { get; set; }

        public bool GlobalOverride { get; set; }
    }
        
    public class AchievementSummary : AchievementBase
    {
    }
}
