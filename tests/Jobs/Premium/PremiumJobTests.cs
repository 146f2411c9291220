using Xunit;

using Android.BillingClient.Api;
using GalveTor.Tests.CalriraTests;

namespace GalveTor.Tests.Jobs.Premium
{
    // The premium page, buying and restoring premium, the store's purchase history.
    public class PremiumJobTests
    {
        static HomeBoundSession OpenPremiumPage()
        {
            var app = new HomeBoundSession();
            app.Do("type VehicleRegText LM16KTR");
            app.Do("tap SearchButton");
            app.Do("tap Premium features");
            return app;
        }

        [Fact]
        public void PremiumPage_ShowsStorePrices_AndUnpaidPurchaseEndsCancelled()
        {
            using var app = OpenPremiumPage();
            Assert.Contains("Yearly £9.99", app.Screen);
            Assert.Contains("£19.99", app.Screen);          // the struck-through double price
            Assert.Contains("Lifetime £2.99", app.Screen);
            Assert.Contains("has been cancelled", app.Do("tap Upgrade to premium"));
        }

        [Fact]
        public void RestorePremium_FindsNothing_OffersPurchaseHistory()
        {
            using var app = OpenPremiumPage();
            Assert.Contains("Premium not found in purchase history", app.Do("tap Restore premium"));
            Assert.Contains("[open] https://play.google.com/store/account/subscriptions", app.Do("tap Subscriptions"));
        }

        // Paid store (tests only): Google takes payment, Calrira cannot reach its purchase server to verify,
        // so the app says verification was interrupted. Calrira keeps the purchase, so the page opened again
        // treats lifetime premium as held and shows the upgraded popup that links it to an account.
        [Fact]
        public void PaidLifetimePurchase_StopsAtVerification_ThenOffersAccountLink()
        {
            PlayStore.Current = new PaidPlayStore();
            try
            {
                using var app = OpenPremiumPage();
                app.Do("tap Lifetime");
                Assert.Contains("purchase interrupted", app.Do("tap Upgrade to premium"));
                app.Do("tap OK");
                app.Do("back");
                app.Do("tap Premium features");
                app.Do("tap Lifetime");
                var screen = app.Do("tap Upgrade to premium");
                Assert.Contains("PremiumUpgradedPopup", screen);
                app.Do("tap Sign up");                       // the sign-up tab, then its button
                app.Do("type EmailEntry sam.buyer@example.com");
                app.Do("type PasswordEntry Secret123!");
                Assert.Contains("An email has been sent to", app.Do("tap Sign up"));
            }
            finally
            {
                PlayStore.Current = new PlayStore();
            }
        }
    }
}
