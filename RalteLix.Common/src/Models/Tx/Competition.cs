/*
 * A competition within a Region, listing its clubs, with an icon URI and a SortOrder value.
 */
using System;
using System.Collections.Generic;

namespace RalteLix.Common.Models.Tx
{
    public class Competition
    {
        public int Id { get; set; }

        public String Name { get; set; }

        public IEnumerable<Club> Clubs { get; set; }

        public Region Region { get; set; }

        public string IconUri { get; set; }

        public int SortOrder { get; set; }
    }
}
