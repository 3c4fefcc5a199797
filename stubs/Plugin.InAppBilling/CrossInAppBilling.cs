// Stand-in for Plugin.InAppBilling's store connection: it lists the premium product but sells nothing; only a test's own call (Testing.BillingTestHooks) gives it a purchase.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Plugin.InAppBilling
{
    public interface IInAppBilling
    {
        Task<bool> ConnectAsync(bool enablePendingPurchases = true);
        Task DisconnectAsync();
        Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds);
        Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string verifyPurchase = null, string obfuscatedAccountId = null, string obfuscatedProfileId = null);
        Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType);
        Task<bool> FinalizePurchaseAsync(string purchaseToken);
    }

    public static class CrossInAppBilling
    {
        static readonly Lazy<IInAppBilling> current = new Lazy<IInAppBilling>(() => new StandInStore());

        public static IInAppBilling Current => current.Value;
    }

    sealed class StandInStore : IInAppBilling
    {
        // What the store sells: one yearly subscription.
        static readonly InAppBillingProduct[] catalogue =
        {
            new InAppBillingProduct { ProductId = "raltelix_prem", Name = "Premium (1 year)", LocalizedPrice = "£4.99" }
        };

        // The store is always reachable.
        public Task<bool> ConnectAsync(bool enablePendingPurchases = true) => Task.FromResult(true);

        public Task DisconnectAsync() => Task.CompletedTask;

        /// <summary>
        /// The item type is ignored and no store is asked: only catalogue entries whose id was
        /// passed come back, so unknown ids give an empty list instead of the plugin's store query.
        /// </summary>
        public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds)
        {
            var ids = productIds ?? Array.Empty<string>();
            return Task.FromResult<IEnumerable<InAppBillingProduct>>(catalogue.Where(p => ids.Contains(p.ProductId)).ToList());
        }

        // Without a purchase given by a test, the buyer backs out of the store sheet: null, as a cancelled purchase.
        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string verifyPurchase = null, string obfuscatedAccountId = null, string obfuscatedProfileId = null)
        {
            var purchase = Testing.BillingTestHooks.Find(productId);
            Console.Out.WriteLine(purchase == null
                ? $"[billing] purchase {productId}: cancelled, nothing bought"
                : $"[billing] purchase {productId}: purchased (test)");
            return Task.FromResult(purchase);
        }

        /// <summary>
        /// The item type is ignored: every purchase a test gave is listed, subscriptions and
        /// one-time items alike, whereas the plugin asks the store for purchases of that type only.
        /// </summary>
        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
        {
            return Task.FromResult<IEnumerable<InAppBillingPurchase>>(Testing.BillingTestHooks.All());
        }

        /// <summary>
        /// Only a token from a purchase a test gave is marked acknowledged; any other token gives
        /// false.
        /// </summary>
        public Task<bool> FinalizePurchaseAsync(string purchaseToken)
        {
            return Task.FromResult(Testing.BillingTestHooks.Acknowledge(purchaseToken));
        }
    }
}

namespace Plugin.InAppBilling.Testing
{
    // For tests only: nothing in the app, no setting and no environment variable calls this.
    public static class BillingTestHooks
    {
        static readonly List<InAppBillingPurchase> purchases = new List<InAppBillingPurchase>();

        // After this, PurchaseAsync for the product returns a Purchased purchase and GetPurchasesAsync lists it.
        public static InAppBillingPurchase GivePurchase(string productId, DateTime whenUtc)
        {
            var id = Guid.NewGuid().ToString("N");
            var purchase = new InAppBillingPurchase
            {
                ProductId = productId,
                TransactionDateUtc = whenUtc,
                TransactionIdentifier = id,
                PurchaseToken = "token-" + id,
                OriginalJson = $"{{\"productId\":\"{productId}\",\"purchaseToken\":\"token-{id}\"}}",
                IsAcknowledged = false,
                State = PurchaseState.Purchased
            };
            lock (purchases)
                purchases.Add(purchase);
            return purchase;
        }

        public static void Reset()
        {
            lock (purchases)
                purchases.Clear();
        }

        internal static InAppBillingPurchase Find(string productId)
        {
            lock (purchases)
                return purchases.Where(p => p.ProductId == productId).OrderByDescending(p => p.TransactionDateUtc).FirstOrDefault();
        }

        internal static List<InAppBillingPurchase> All()
        {
            lock (purchases)
                return purchases.ToList();
        }

        internal static bool Acknowledge(string purchaseToken)
        {
            lock (purchases)
            {
                var purchase = purchases.FirstOrDefault(p => p.PurchaseToken == purchaseToken);
                if (purchase == null)
                    return false;
                purchase.IsAcknowledged = true;
                return true;
            }
        }
    }
}
