using System;
using TinyMessenger;

namespace RalteLix.Messages
{
    /// <summary>
    /// A match was deleted.
    /// </summary>
    public class MatchDeletedMessage : ITinyMessage
    {
        /// <summary>
        /// Always null: this message carries no sender.
        /// </summary>
        public object Sender => null;

        /// <summary>
        /// The deleted match's id.
        /// </summary>
        public Guid Id { get; set; }
    }
}
