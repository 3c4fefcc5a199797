using TinyMessenger;

namespace RalteLix.Messages
{
    /// <summary>
    /// A match was edited. Sender is a MatchViewModel holding the saved values.
    /// </summary>
    public class MatchUpdatedMessage : TinyMessageBase
    {
        public MatchUpdatedMessage(object sender) : base(sender)
        {
        }
    }
}
