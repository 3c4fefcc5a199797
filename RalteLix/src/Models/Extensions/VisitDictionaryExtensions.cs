using RalteLix.Common.Models.Tx;
using System;
using System.Collections.Generic;

namespace RalteLix.Models.Extensions
{
    public static class VisitDictionaryExtensions
    {
        /// <summary>
        /// The id of the visit stored under the key, or null when the key is missing.
        /// </summary>
        public static Guid? ItemIdOrNull(this IDictionary<string, VisitSummary> visits, string key)
        {
            return visits.TryGetValue(key, out var visit) ? visit.Id : (Guid?)null;
        }
    }
}
