using TinyMessenger;

namespace RalteLix.Messages
{
    /// <summary>
    /// A club was picked from a list. Sender is the ClubViewModel.
    /// </summary>
    public class ClubSelectedMessage : TinyMessageBase
    {
        public ClubSelectedMessage(object sender) : base(sender)
        {
        }
    }
}
