/*
 * Handles the annual premium subscription through the in-app billing plugin and keeps the server's
 * record of it in step. PurchaseSubscription and RestorePurchases connect to the store, find or
 * make the purchase, and build a PurchaseReceipt with a platform-specific token. They hand that
 * receipt to RegistePurchase, which registers it with the API and then refreshes the current user.
 * Premium status and expiry are afterwards read from that refreshed user, not from the store. Each
 * method that connects to billing disconnects in a finally block, and failures come back as an
 * empty string or an unsuccessful PurchaseResult.
 */
using RalteLix.Common;
using RalteLix.Common.Communication;
using RalteLix.Common.Models.Tx;
using RalteLix.Messages;
using RalteLix.Utilities;
using Microsoft.Extensions.Caching.Memory;
using Plugin.InAppBilling;
using Prism.Navigation;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using RalteLix.Services.Interfaces;
using TinyMessenger;

namespace RalteLix.Services
{
    public class EntitlementsService : ServiceBase, IEntitlementsService
    {
        IEntitlementsSettings _settings;

        /// <summary>
        /// The store product id of the annual subscription. It is used to query, buy and match
        /// restored purchases, and it appears in the Android management link.
        /// </summary>
        private string annual_subscription_sku = "raltelix_prem";
        /// <summary>
        /// These 12 months and 5 extra days are passed to AddSubTime when deciding whether a
        /// non-Android purchase found by restore is still current.
        /// </summary>
        private int subscription_months = 12;
        private int subscription_extra_days = 5;


        public EntitlementsService(INavigationService navigation,
            IMemoryCache cache,
            IEntitlementsSettings entitlementSettings,
            ICacheService offlineCache,
            IErrorService error,
            INetworkService network,
            IAuthenticationService authentication,
            IApiClientFactory apiClientFactory,
            ITinyMessengerHub messaging)
            : base(navigation, cache, offlineCache, error, network, authentication, apiClientFactory, messaging)
        {
            _settings = entitlementSettings;
        }

        public async Task ManageSubscription()
        {
            string url = string.Empty;

            // iOS gets a fixed help page and Android gets the store's subscription list, narrowed
            // to this product and package when a SKU is set. On any other platform the url stays
            // empty and nothing is opened.
            if (DeviceInfo.Platform == DevicePlatform.iOS)
                url = "https://support.apple.com/HT202039"; // iOS manage subscription info
            else if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                if (string.IsNullOrWhiteSpace(this.annual_subscription_sku))
                    url = "https://play.google.com/store/account/subscriptions";
                else
                    url = $"https://play.google.com/store/account/subscriptions?sku={annual_subscription_sku}&package={AppInfo.PackageName}";
            }

            if (string.IsNullOrWhiteSpace(url))
                return;

            await Browser.OpenAsync(url);
        }

        public async Task<string> GetProductDetails()
        {
            var billing = CrossInAppBilling.Current;

            try
            {
                var connected = await billing.ConnectAsync(true);
                if (!connected)
                {
                    //Couldn't connect to billing, could be offline
                    return string.Empty;
                }

                // Only the annual SKU is queried. Each returned product appends "Name (ProductId)
                // - LocalizedPrice" with no separator, so several products would run together.
                var productInfos = await billing.GetProductInfoAsync(ItemType.Subscription, new string[] { this.annual_subscription_sku});

                string result = "";

                foreach (var productInfo in productInfos)
                {
                    result += $"{productInfo.Name} ({productInfo.ProductId}) - {productInfo.LocalizedPrice}";
                }

                return result;
            }
            catch (InAppBillingPurchaseException)
            {
            }
            catch (Exception)
            {
                
            }
            finally
            {
                // This runs on every path, including the early return after a failed connect.
                // Swallowed exceptions fall through to the empty string below.
                await billing.DisconnectAsync();
            }
            return string.Empty;
        }

        public async Task<PurchaseResult> RestorePurchases()
        {
            var billing = CrossInAppBilling.Current;


            try
            {
                var connected = await billing.ConnectAsync(true);
                if (!connected)
                {
                    //Couldn't connect to billing, could be offline
                    return new PurchaseResult { Success = false };
                }
                bool foundStuff = false;
                var purchases = await CrossInAppBilling.Current.GetPurchasesAsync(ItemType.Subscription);
                // Only purchases of the annual SKU count. If there are none, or the store returned
                // null, nothing is registered and Success is false.
                if (purchases != null && purchases.Any(p => p.ProductId == this.annual_subscription_sku))
                {
                    // The most recent purchase by TransactionDateUtc is the one used, so an older
                    // purchase never outranks a newer one.
                    var recentSub = purchases.Where(p => p.ProductId == this.annual_subscription_sku).OrderByDescending(i => i.TransactionDateUtc).ToList()[0];

                    if (recentSub != null)
                    {
                        if (DeviceInfo.Platform == DevicePlatform.Android)
                        {
                            foundStuff = true;

                            var pr = new PurchaseReceipt
                            {
                                DeviceType = Device.RuntimePlatform,
                                PurchaseDateUtc = recentSub.TransactionDateUtc,
                                PurchaseToken = recentSub.PurchaseToken,
                                ReceiptInfo = recentSub.OriginalJson,
                                ProductName = recentSub.ProductId,
                                userId = this.Authentication.CurrentUser.Id
                            };

                            await this.RegistePurchase(pr); 
                        }
                        else
                        {
                            // Elsewhere the purchase counts only while AddSubTime, given the
                            // purchase date, 12 months and 5 extra days, is still in the future.
                            // An older one registers nothing and leaves Success false.
                            if (recentSub.TransactionDateUtc.AddSubTime(this.subscription_months, this.subscription_extra_days) > DateTime.UtcNow)
                            {
                                foundStuff = true;

                                var pr = new PurchaseReceipt
                                {
                                    DeviceType = Device.RuntimePlatform,
                                    PurchaseDateUtc = recentSub.TransactionDateUtc,
                                    PurchaseToken = recentSub.TransactionIdentifier,    // This isn't the correct thing but it's required to be not null so transactionIdentifier gets defaulted to as well since that's how the receipt is identified by in ios
                                    ReceiptInfo = recentSub.OriginalJson,
                                    ProductName = recentSub.ProductId,
                                    userId = this.Authentication.CurrentUser.Id
                                };

                                await this.RegistePurchase(pr);
                            }
                        }

                        if (DeviceInfo.Platform == DevicePlatform.Android)
                        {
                            // A null IsAcknowledged is treated as not acknowledged. Finalizing
                            // happens after registration, and a finalize failure is ignored so it
                            // does not undo the restore.
                            if (!recentSub.IsAcknowledged.HasValue || !recentSub.IsAcknowledged.Value)
                            {
                                try
                                {
                                    await CrossInAppBilling.Current.FinalizePurchaseAsync(recentSub.PurchaseToken);
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }                                        
                }
                else
                {
                   
                    return new PurchaseResult { Success = foundStuff };
                }

                return new PurchaseResult { Success = foundStuff };

            }
            catch (Exception)
            {
                // Any failure, including the server rejecting the receipt in RegistePurchase,
                // reports Success false even when a store purchase was found.
                return new PurchaseResult { Success = false };
            }
            finally
            {
                await CrossInAppBilling.Current.DisconnectAsync();
            }
        }

        /// <summary>
        /// Registration runs before RefreshUser, so the reloaded CurrentUser reflects the server
        /// state after the receipt is recorded. If registration throws, the user is not refreshed.
        /// </summary>
        public async Task RegistePurchase(PurchaseReceipt pr)
        {
             await this.Api.GetApiClient().RegisterPurchase(pr);
            await this.Authentication.RefreshUser();
        }

        public async Task<PurchaseResult> PurchaseSubscription()
        {
            // This is returned untouched on every failure or cancellation path, so callers see its
            // default Success value in all those cases.
            var retVal = new PurchaseResult();

            var billing = CrossInAppBilling.Current;

            try
            {
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    return retVal;
                }

                var connected = await billing.ConnectAsync(true);
                if (!connected)
                    return retVal;

                var purchase = await CrossInAppBilling.Current.PurchaseAsync(this.annual_subscription_sku, ItemType.Subscription, null, null, null);
                // A null purchase is treated as the user cancelling and returns retVal without an
                // error.
                if (purchase == null) //Cancelled
                    return retVal;

                if (purchase.State == PurchaseState.Purchased)
                {
                    var pr = new PurchaseReceipt
                    {
                        DeviceType = Device.RuntimePlatform,
                        PurchaseDateUtc = purchase.TransactionDateUtc,
                        PurchaseToken = DeviceInfo.Platform == DevicePlatform.Android ? purchase.PurchaseToken : purchase.TransactionIdentifier, // Androied needs to use the purchase token to finalise it
                        ReceiptInfo = purchase.OriginalJson,
                        ProductName = purchase.ProductId,
                        userId = this.Authentication.CurrentUser.Id
                    };
                  
                    // The receipt is registered before the Android finalize, so a finalize failure
                    // below still leaves the server record and premium status in place.
                    await this.RegistePurchase(pr);

                    try
                    {
                        if (DeviceInfo.Platform == DevicePlatform.Android)
                        {
                            await CrossInAppBilling.Current.FinalizePurchaseAsync(purchase.PurchaseToken);
                        }
                    }
                    catch (Exception)
                    {
                        //Couldn't finalize the purchase - purchase isn't consumed / item granted 
                    }

                    // Other parts of the app receive SubscribedMessage. The publish is not awaited
                    // before returning Success.
                    this.Messaging.PublishAsync(new SubscribedMessage());
                    return new PurchaseResult { Success = true };
                }
                else
                {
                    // Any state other than Purchased becomes an exception that the catch blocks
                    // swallow, so the method ends at retVal.
                    throw new InAppBillingPurchaseException(PurchaseError.GeneralError);
                }
            }
            catch (InAppBillingPurchaseException)
            {
            }
            catch (Exception)
            {
            }
            finally
            {
                await CrossInAppBilling.Current.DisconnectAsync();
            }

            return retVal;
        }

        public async Task<bool> GetIsProUser()
        {
            // Reads IsPremium from CurrentUser as last loaded, without asking the store.
            // Registering or removing a subscription refreshes that user.
            return await Task.FromResult(this.Authentication.CurrentUser.IsPremium);
        }

        public async Task<string> GetSubscriptionEndDateString()
        {
            // The format is a two-digit day, full month name, comma and four-digit year in the
            // current culture. A null PremiumExpiresOnUtc makes .Value throw.
            return await Task.FromResult(this.Authentication.CurrentUser.PremiumExpiresOnUtc.Value.ToString("dd MMMM, yyyy"));
        }

        public async Task RemoveSubscription()
        {
            try
            {
                // The user is refreshed only if the API removal succeeds. Exceptions are
                // swallowed, so callers get no sign of failure.
                await Api.GetApiClient().RemoveSubscription(Authentication.CurrentUser.Id);
                await this.Authentication.RefreshUser();

            }
            catch (Exception)
            {
            }
        }
    }
}
