/*
 * Describes a club with its current and previous grounds and its league, plus ClubComparer, which
 * treats two clubs as equal when their Ids match and hashes by Id. This makes the comparer usable
 * with Distinct, HashSet or dictionary keys.
 */
using System;
using System.Collections.Generic;

namespace RalteLix.Common.Models.Tx
{
    public class Club
    {
        public Int32 Id { get; set; }

        public String Name { get; set; }

        public String Country { get; set; }

        public String BadgeUri { get; set; }

        public string OrigBadgeUri { get; set; }

        public Ground CurrentGround { get; set; }

        public IEnumerable<Ground> PreviousGrounds { get; set; }

        public Competition League { get; set; }
    }

    public class ClubComparer : IEqualityComparer<Club>
    {
        public bool Equals(Club x, Club y)
        {
            return x.Id == y.Id;
        }

        public int GetHashCode(Club obj)
        {
            return obj.Id;
        }
    }
}
