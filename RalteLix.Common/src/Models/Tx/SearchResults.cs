/*
 * Result containers: ItemsSummary<T> holds a list of items, facet filters and an ItemsTotal kept
 * separately from Items; each Filter names a field and lists values with their counts.
 */
using System.Collections.Generic;

namespace RalteLix.Common.Models.Tx
{
    public class FilterItem
    { 
        public string Value { get; set; }

        public long Count { get; set; }
    }
    
    public class Filter
    {
        public string Field { get; set; }

        public List<FilterItem> Items { get; set; }
    }

    public class ItemsSummary<T>
    {
        public List<T> Items { get; set; }

        public List<Filter> Filters { get; set; }

        public int ItemsTotal { get; set; }
    }
}
