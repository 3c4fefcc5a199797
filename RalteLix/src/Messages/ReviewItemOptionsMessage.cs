using TinyMessenger;

namespace RalteLix.Messages
{
    /// <summary>
    /// The options of a review were asked for. Sender is the ReviewItemViewModel.
    /// </summary>
    public class ReviewItemOptionsMessage : TinyMessageBase
    {
        public ReviewItemOptionsMessage(object sender) : base(sender)
        {
        }
    }
}
