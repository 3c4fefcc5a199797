/*
 * A named grouping of competitions under an integer Id.
 */
using System.Collections.Generic;

namespace RalteLix.Common.Models.Tx
{
    public class CompetitionGroup
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public IEnumerable<Competition> Competitions { get; set; }
    }
}
