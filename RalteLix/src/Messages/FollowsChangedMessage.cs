using TinyMessenger;

namespace RalteLix.Messages
{
    /// <summary>
    /// The signed-in user followed or unfollowed someone.
    /// </summary>
    public class FollowsChangedMessage : ITinyMessage
    {
        /// <summary>
        /// Always null: this message carries no sender.
        /// </summary>
        public object Sender => null;

        public int UserId { get; set; }

        public bool IsFollowed { get; set; }
    }
}
