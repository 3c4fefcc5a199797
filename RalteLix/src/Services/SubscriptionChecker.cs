/*
 * Turns a subscription check into a call to RestorePurchases on the entitlements service given
 * once through the constructor.
 */
using RalteLix.Common.Models.Tx;
using RalteLix.Services.Interfaces;
using Plugin.InAppBilling;

namespace RalteLix.Services
{
    public class SubscriptionChecker
    {
        IEntitlementsService _entitlementsService;

        public SubscriptionChecker(IEntitlementsService entitlements)
        {
            _entitlementsService = entitlements;
        }

        public void CheckSubscription()
        {
            _entitlementsService.RestorePurchases();
        }
    }
}
