/*
 * Result of a deletion check: a CanDelete flag plus a list of reasons, each a plain description.
 */
using System.Collections.Generic;

namespace RalteLix.Common.Models.Tx
{
    public class DeleteReason
    {
        public string Description { get; set; }
    }

    public class DeleteCheck
    {
        public bool CanDelete { get; set; }

        public List<DeleteReason> Reasons { get; set; }
    }
}
