using TinyMessenger;

namespace RalteLix.Messages
{
    /// <summary>
    /// The visit types saved for a ground were changed.
    /// </summary>
    public class GroundsVisitedChangedMessage : ITinyMessage
    {
        /// <summary>
        /// Always null: this message carries no sender.
        /// </summary>
        public object Sender => null;
    }
}
