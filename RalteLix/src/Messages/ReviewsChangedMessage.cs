using TinyMessenger;

namespace RalteLix.Messages
{
    /// <summary>
    /// A review was added, edited or deleted.
    /// </summary>
    public class ReviewsChangedMessage : ITinyMessage
    {
        /// <summary>
        /// Always null: this message carries no sender.
        /// </summary>
        public object Sender => null;

        /// <summary>
        /// The review's ground, or null when the ground is not known (a delete from a list).
        /// </summary>
        public int? GroundId { get; set; }

        /// <summary>
        /// The review's author.
        /// </summary>
        public int UserId { get; set; }
    }
}
