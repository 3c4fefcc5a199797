/*
 * Exercises the yearly premium subscription from the settings screen by tapping through app.Host,
 * then checking the returned screen text, toasts, published messages, the local entitlement and
 * the server's user record. Billing purchases live in BillingTestHooks, which is shared outside
 * any one AppSession, so they are reset before and after each test. A test must call GivePurchase
 * before tapping Subscribe or Restore for the purchase to be seen.
 */
using System;
using System.Linq;
using Acr.UserDialogs;
using Plugin.InAppBilling.Testing;
using RalteLix.Messages;
using RalteLix.Services.Interfaces;
using RalteLix.ViewModels.Profile;
using TinyMessenger;
using Xamarin.Essentials.Testing;
using Xunit;

namespace RalteLix.Tests
{
    /// <summary>
    /// The yearly subscription through the store stand-in, which sells nothing unless a test gives
    /// it a purchase, and the server, which makes a member pro only for a registered purchase.
    /// </summary>
    public class SubscriptionTests : IDisposable
    {
        private readonly AppSession app = new AppSession();

        /// <summary>
        /// Runs before every test, so a purchase given by an earlier test can't leak into this one.
        /// </summary>
        public SubscriptionTests() => BillingTestHooks.Reset();

        public void Dispose()
        {
            app.Dispose();
            // Reset again once the session is gone, leaving no purchase behind for whatever runs
            // next.
            BillingTestHooks.Reset();
        }

        /// <summary>
        /// Blocks on Result and reads IsPremium from the user the authentication service returns,
        /// which is the server's view and not the local entitlement.
        /// </summary>
        private bool ServerSaysPro() => app.Resolve<IAuthenticationService>().GetUser().Result.IsPremium;

        /// <summary>
        /// The cast only holds while the settings page is current, so call this only after
        /// OpenSettings; it reads the binding context on the host's loop.
        /// </summary>
        private EditProfileViewModel Settings() => app.Host.OnLoop(() => (EditProfileViewModel)app.Host.Current.Page.BindingContext);

        [Fact]
        public void SubscribeUnpaidShowsThePriceAndEndsNotPurchased()
        {
            EditingTests.OpenSettings(app);
            // The first tap returns the screen listing the product id with its price.
            Assert.Contains("Premium (1 year) (raltelix_prem) - £4.99", app.Host.FindAndTap("Subscribe"));

            var screen = app.Host.FindAndTap("Subscribe to Premium");
            Assert.Contains("(EditSubscriptionPage)", screen);
            Assert.Equal("Your subscription was not purchased", ((UserDialogsImplementation)UserDialogs.Instance).Toasts.Last());
            Assert.False(app.Resolve<IEntitlementsService>().GetIsProUser().Result);
            Assert.False(ServerSaysPro());
        }

        [Fact]
        public void SubscribeWithAPurchaseRegistersItAndShowsSubscribed()
        {
            var bought = DateTime.UtcNow;
            BillingTestHooks.GivePurchase("raltelix_prem", bought);
            EditingTests.OpenSettings(app);
            var published = 0;
            // Counts each SubscribedMessage publication, so the test can assert there was exactly
            // one.
            app.Resolve<ITinyMessengerHub>().Subscribe<SubscribedMessage>(_ => published++);

            app.Host.FindAndTap("Subscribe");
            var screen = app.Host.FindAndTap("Subscribe to Premium");
            Assert.Contains("(SubscribedPage)", screen);
            Assert.Contains("Thanks for subscribing", screen);
            Assert.Equal(1, published);
            Assert.True(app.Resolve<IEntitlementsService>().GetIsProUser().Result);
            var until = app.Resolve<IAuthenticationService>().GetUser().Result.PremiumExpiresOnUtc.Value;
            // Allows one minute either side of a year after purchase: bought 12:00 accepts 11:59
            // to 12:01 a year later.
            Assert.InRange(until, bought.AddYears(1).AddMinutes(-1), bought.AddYears(1).AddMinutes(1));
        }

        [Fact]
        public void RestoreFindsNothingUnpaid_ThenFindsTheGivenPurchase()
        {
            EditingTests.OpenSettings(app);
            var screen = app.Host.FindAndTap("Restore purchases");
            Assert.Contains("Free with ads", screen);
            Assert.False(Settings().UserIsPro);

            // The second restore in the same test finds the purchase given after the first one
            // found nothing.
            BillingTestHooks.GivePurchase("raltelix_prem", DateTime.UtcNow);
            screen = app.Host.FindAndTap("Restore purchases");
            Assert.True(Settings().UserIsPro);
            Assert.Contains("Subscription ends", screen);
            Assert.True(ServerSaysPro());
        }

        [Fact]
        public void ManageOpensTheStoresSubscriptionPage()
        {
            BillingTestHooks.GivePurchase("raltelix_prem", DateTime.UtcNow);
            EditingTests.OpenSettings(app);
            app.Host.FindAndTap("Restore purchases");
            // Emptied here so only actions caused by the Manage tap are checked.
            DeviceActions.Clear();

            app.Host.FindAndTap("Manage subscription");
            Assert.Contains(DeviceActions.Entries, e => e.StartsWith("[browser] open ") && e.Contains("subscriptions?sku=raltelix_prem"));
        }

        [Fact]
        public void RemoveEndsTheSubscription()
        {
            BillingTestHooks.GivePurchase("raltelix_prem", DateTime.UtcNow);
            EditingTests.OpenSettings(app);
            app.Host.FindAndTap("Restore purchases");
            Assert.True(Settings().UserIsPro);

            // Runs the command directly on the loop with a null parameter rather than tapping,
            // then reads the screen.
            app.Host.OnLoop(() => Settings().WipeSubscriptionClickedCommand.Execute(null));
            var screen = app.Host.Screen();
            Assert.Contains("Free with ads", screen);
            Assert.False(Settings().UserIsPro);
            Assert.False(ServerSaysPro());
        }
    }
}
