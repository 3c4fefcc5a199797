/*
 * Describes an achievement: a named badge, optionally tied to a region, whose Criteria hold a UTC
 * time window and a list of ground ids.
 */
using System;

namespace RalteLix.Common.Models.Tx
{
    public class Achievement
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string BadgeUri { get; set; }

        public string Region { get; set; }

        public Criteria AchievementCriteria { get; set; }

        public bool GlobalOverride { get; set; }
    }
}
