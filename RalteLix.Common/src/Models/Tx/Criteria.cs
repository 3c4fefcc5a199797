/*
 * Achievement criteria: a UTC window from FromUtc to UntilUtc and a list of ground ids.
 */
using System;
using System.Collections.Generic;

namespace RalteLix.Common.Models.Tx
{
    public class Criteria
    {
        public DateTime FromUtc { get; set; }

        public DateTime UntilUtc { get; set; }

        public List<int> GroundIds { get; set; }
    }
}
