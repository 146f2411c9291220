using System;
using System.Linq;
using System.Threading.Tasks;
using Android.BillingClient.Api;
using Calrira;
using Xunit;

namespace GalveTor.Tests.CalriraTests
{
    // Calrira's jobs through its own builder, on the Play Billing stand-in.
    public class CalriraJobTests : IDisposable
    {
        private readonly RecordingHandler handler = new RecordingHandler();

        public CalriraJobTests()
        {
            CalriraTestKit.NewConfigHome();
            PlayStore.Current = new PlayStore();
        }

        public void Dispose()
        {
            // Puts the default store back so that a PaidPlayStore set by a test does not reach
            // later tests.
            PlayStore.Current = new PlayStore();
        }

        [Fact]
        public async Task Start_OnUnpaidStore_HoldsNoPurchases()
        {
            var calrira = CalriraTestKit.Build(handler);

            Assert.True(await calrira.Start());
            Assert.Empty(calrira.Purchases());
        }

        [Fact]
        public async Task PurchasableProducts_ListsEveryRegisteredProductWithPrice()
        {
            var calrira = CalriraTestKit.Build(handler);
            await calrira.Start();

            var products = await calrira.PurchasableProducts();

            // Four is the two consumables, one non-consumable and one subscription CalriraTestKit
            // registers; only premium.lifetime passes the NonConsumable filter below.
            Assert.Equal(4, products.Count);
            Assert.All(products, p => Assert.False(string.IsNullOrEmpty(p.LocalisedPrice)));
            var yearly = products.Single(p => p.ProductId == "premium.yearly");
            Assert.Equal(ProductType.AutoRenewSubscription, yearly.Type);
            Assert.Equal(1, yearly.SubscriptionPeriod);
            Assert.Equal(SubscriptionPeriodUnit.Year, yearly.SubscriptionPeriodUnit);
            Assert.Equal(ProductType.Consumable, products.Single(p => p.ProductId == "basic.check").Type);
            Assert.Single(await calrira.PurchasableProducts(p => p.Type == ProductType.NonConsumable));
        }

        [Fact]
        public async Task PurchaseProduct_OnUnpaidStore_EndsCancelled()
        {
            var calrira = CalriraTestKit.Build(handler);
            await calrira.Start();

            // True only says the purchase flow was started; its outcome arrives later through the
            // handler, hence the wait on Heard.
            Assert.True(await calrira.PurchaseProduct("premium.yearly"));

            var heard = await handler.Heard.Task.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal(PurchaseStatus.Cancelled, heard.Status);
            Assert.Null(heard.Purchase);
            Assert.Empty(calrira.Purchases());
        }

        [Fact]
        public async Task PurchaseProduct_NeverRegistered_Fails()
        {
            var calrira = CalriraTestKit.Build(handler);
            await calrira.Start();

            // An id missing from the builder's product lists is rejected by throwing, with the
            // generic Error code.
            var error = await Assert.ThrowsAsync<ICalriraException>(() => calrira.PurchaseProduct("never.registered"));
            Assert.Equal(ICalriraError.Error, error.Error);
        }

        [Fact]
        public async Task RestorePurchases_OnUnpaidStore_FindsNothing()
        {
            var calrira = CalriraTestKit.Build(handler, CalriraTestKit.ClosedPort());
            await calrira.Start();

            Assert.Empty((await calrira.RestorePurchases()).Purchases);
        }

        [Fact]
        public async Task RefreshPurchases_OnUnpaidStore_FindsNothing()
        {
            var calrira = CalriraTestKit.Build(handler, CalriraTestKit.ClosedPort());
            await calrira.Start();

            Assert.Empty(await calrira.RefreshPurchases());
        }

        [Fact]
        public async Task PaidPurchase_WithPurchaseServerDown_KeepsFallbackPurchaseAcrossInstances()
        {
            PlayStore.Current = new PaidPlayStore();
            var port = CalriraTestKit.ClosedPort();
            var calrira = CalriraTestKit.Build(handler, port);
            await calrira.Start();

            await calrira.PurchaseProduct("premium.lifetime");

            var heard = await handler.Heard.Task.WaitAsync(TimeSpan.FromSeconds(30));
            // The purchase is still delivered when the server cannot be reached, as an unverified
            // purchase with status NetworkError.
            Assert.Equal(PurchaseStatus.NetworkError, heard.Status);
            Assert.Equal("premium.lifetime", heard.Purchase.ProductId);
            Assert.False(heard.Purchase.Verified);

            // A second manager over the same config home and port, not even started, reads the
            // saved purchase back with the same CalriraId.
            var again = CalriraTestKit.Build(new RecordingHandler(), port);
            var kept = Assert.Single(again.Purchases());
            Assert.Equal(ProductType.NonConsumable, kept.Type);
            Assert.Equal(heard.Purchase.CalriraId, kept.CalriraId);
        }
    }
}
