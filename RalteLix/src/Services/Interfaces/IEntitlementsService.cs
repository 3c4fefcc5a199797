/*
 * Declares subscription handling: buying, restoring and registering purchases, pro-user status,
 * the end date as text, and managing or removing the subscription.
 */
using RalteLix.Common.Models.Tx;
using System.Threading.Tasks;

namespace RalteLix.Services.Interfaces
{
    public interface IEntitlementsService
    {
        Task ManageSubscription();

        Task<string> GetProductDetails();

        Task<PurchaseResult> RestorePurchases();

        Task RegistePurchase(PurchaseReceipt pr);

        Task<PurchaseResult> PurchaseSubscription();

        Task<bool> GetIsProUser();

        Task<string> GetSubscriptionEndDateString();

        Task RemoveSubscription();
    }
}
