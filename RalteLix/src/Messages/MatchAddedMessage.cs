using TinyMessenger;

namespace RalteLix.Messages
{
    /// <summary>
    /// A match was added. Sender is the new MatchViewModel.
    /// </summary>
    public class MatchAddedMessage : TinyMessageBase
    {
        public MatchAddedMessage(object sender) : base(sender)
        {
        }
    }
}
