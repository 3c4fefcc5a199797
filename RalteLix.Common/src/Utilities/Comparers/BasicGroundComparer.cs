/*
 * Compares grounds by Id alone; GetHashCode returns 0 for null and the Id otherwise, while Equals
 * reads the Id of both arguments directly.
 */
using System.Collections.Generic;
using RalteLix.Common.Models.Tx;

namespace RalteLix.Common.Utilities.Comparers
{
    public class BasicGroundComparer : EqualityComparer<Ground>
    {
        public override bool Equals(Ground x, Ground y)
        {
            return x.Id == y.Id;
        }

        public override int GetHashCode(Ground obj)
        {
            return obj is null ? 0 : obj.Id;
        }
    }
}
