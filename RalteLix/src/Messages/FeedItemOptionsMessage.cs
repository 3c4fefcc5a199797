using TinyMessenger;

namespace RalteLix.Messages
{
    /// <summary>
    /// The options of a feed item were asked for. Sender is the FeedItemViewModel.
    /// </summary>
    public class FeedItemOptionsMessage : TinyMessageBase
    {
        public FeedItemOptionsMessage(object sender) : base(sender)
        {
        }
    }
}
