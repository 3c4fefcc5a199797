/*
 * A user's free-text status update with its id, date and linked activity id.
 */
using System;

namespace RalteLix.Common.Models.Tx
{
    public class StatusUpdate
    {
        public Guid Id { get; set; }
        public int UserId { get; set; }
        public string Content { get; set; }
        public DateTime Date { get; set; }
        public string ActivityId { get; set; }
    }
}
