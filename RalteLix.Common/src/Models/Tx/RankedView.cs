/*
 * Ranked friends split into sections, each a sequence of RankedFriend.
 */
using System.Collections.Generic;

namespace RalteLix.Common.Models.Tx
{
    public class RankedView
    {
        public IEnumerable<IEnumerable<RankedFriend>> RankingSections { get; set; }
    }
}
