using TinyMessenger;

namespace RalteLix.Messages
{
    /// <summary>
    /// The options of a comment were asked for. Sender is the SingleCommentViewModel.
    /// </summary>
    public class CommentOptionsMessage : TinyMessageBase
    {
        public CommentOptionsMessage(object sender) : base(sender)
        {
        }
    }
}
