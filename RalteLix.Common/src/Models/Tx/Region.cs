/*
 * A region that groups competitions, with a RegionType, an icon URI and a SortOrder value.
 */
using System.Collections.Generic;

namespace RalteLix.Common.Models.Tx
{
    public class Region
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public int SortOrder { get; set; }

        public RegionType RegionType { get; set; }

        public string IconUri { get; set; }

        public IEnumerable<Competition> Competitions { get; set; }
    }
}
