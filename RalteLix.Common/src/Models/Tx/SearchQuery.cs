/*
 * A search request: a free-text Phrase plus any number of name/value filters.
 */
using System.Collections.Generic;

namespace RalteLix.Common.Models.Tx
{
    public class SearchFilter
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class SearchQuery
    {
        public List<SearchFilter> Filters { get; set; }
        
        public string Phrase { get; set; }
    }
}
