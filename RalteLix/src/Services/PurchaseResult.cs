namespace RalteLix.Services
{
    /// <summary>
    /// The outcome of buying or restoring the subscription.
    /// </summary>
    public class PurchaseResult
    {
        /// <summary>
        /// True only when a purchase was found and registered with the server.
        /// </summary>
        public bool Success { get; set; }
    }
}
