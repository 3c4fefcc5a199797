using TinyMessenger;

namespace RalteLix.Messages
{
    /// <summary>
    /// Saved or pending visits changed.
    /// </summary>
    public class RefreshVisitsMessage : ITinyMessage
    {
        /// <summary>
        /// Always null: this message carries no sender.
        /// </summary>
        public object Sender => null;

        public RefreshVisitsScope Scope { get; set; }
    }
}
