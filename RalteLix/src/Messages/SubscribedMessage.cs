using TinyMessenger;

namespace RalteLix.Messages
{
    /// <summary>
    /// A subscription was bought and registered.
    /// </summary>
    public class SubscribedMessage : ITinyMessage
    {
        /// <summary>
        /// Always null: this message carries no sender.
        /// </summary>
        public object Sender => null;
    }
}
