using TinyMessenger;

namespace RalteLix.Messages
{
    /// <summary>
    /// A ground was added to or removed from the user's favourites.
    /// </summary>
    public class FavouritesChangedMessage : ITinyMessage
    {
        /// <summary>
        /// Always null: this message carries no sender.
        /// </summary>
        public object Sender => null;
    }
}
