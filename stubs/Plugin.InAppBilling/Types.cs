// Stand-in for Plugin.InAppBilling's data types: products, purchases, their states and the purchase exception.
using System;

namespace Plugin.InAppBilling
{
    public enum ItemType
    {
        InAppPurchase,
        Subscription
    }

    public enum PurchaseState
    {
        Unknown,
        Purchased,
        Canceled,
        Pending
    }

    /// <summary>
    /// Only GeneralError exists here, while the plugin's PurchaseError also has values such as
    /// UserCancelled and ItemUnavailable.
    /// </summary>
    public enum PurchaseError
    {
        GeneralError
    }

    public class InAppBillingProduct
    {
        public string Name { get; set; }
        public string ProductId { get; set; }
        public string LocalizedPrice { get; set; }
    }

    public class InAppBillingPurchase
    {
        public string ProductId { get; set; }
        public DateTime TransactionDateUtc { get; set; }
        public string TransactionIdentifier { get; set; }
        public string PurchaseToken { get; set; }
        public string OriginalJson { get; set; }
        public bool? IsAcknowledged { get; set; }
        public PurchaseState State { get; set; }
    }

    public class InAppBillingPurchaseException : Exception
    {
        public InAppBillingPurchaseException(PurchaseError error) : base($"Purchase failed: {error}")
        {
            PurchaseError = error;
        }

        public PurchaseError PurchaseError { get; }
    }
}
