using TinyMessenger;

namespace RalteLix.Messages
{
    /// <summary>
    /// The signed-in user's profile was changed.
    /// </summary>
    public class ProfileEditedMessage : ITinyMessage
    {
        /// <summary>
        /// Always null: this message carries no sender.
        /// </summary>
        public object Sender => null;
    }
}
