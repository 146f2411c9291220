/*
 * Drives the vehicle check page through a HomeBoundSession as a user would, with text commands
 * such as "type", "tap" and "back", each of which returns the screen that follows. Every test
 * reaches the page through OpenCheckPage, and most then restore an earlier check by code through
 * RestoreWithCode before asserting on results, VIN verification, sharing, links and the finance
 * and salvage panels. The purchase tests stop at the store. One keeps the default unpaid store,
 * and the other swaps PlayStore.Current for a paid store and puts the default back in a finally
 * block.
 */
using Android.BillingClient.Api;
using GalveTor.Tests.CalriraTests;
using Xunit;

namespace GalveTor.Tests.Jobs.Premium
{
    // The vehicle check page opened from the vehicle details page.
    public class VehicleCheckJobTests
    {
        /// <summary>
        /// Opens the check page for the given registration, LM16KTR by default, and hands the
        /// session to the caller, which disposes it through using.
        /// </summary>
        static HomeBoundSession OpenCheckPage(string reg = "LM16KTR")
        {
            var app = new HomeBoundSession();
            // The check reads the start screen, so the dialog is dismissed only when it is present
            // and the typed registration reaches the search field.
            if (app.Screen.Contains("purchase interrupted")) app.Do("tap OK");   // a premium user's start (no purchase server)
            app.Do("type VehicleRegText " + reg);
            app.Do("tap SearchButton");
            app.Do("tap Vehicle check");
            return app;
        }

        // A vehicle checked before (here or by an earlier session: the garage is kept in statics) asks first.
        static void OpenRestorePopup(HomeBoundSession app)
        {
            // Do returns the screen that follows, so OK is tapped only when the confirmation
            // appeared; otherwise the tap leads straight to the restore options.
            if (app.Do("tap Restore purchase").Contains("Restore Vehicle Check?")) app.Do("tap OK");
            app.Do("tap Use Restore Code");
        }

        /// <summary>
        /// The result screen is not returned, so callers read it afterwards from app.Screen.
        /// </summary>
        static void RestoreWithCode(HomeBoundSession app, string code)
        {
            OpenRestorePopup(app);
            app.Do("type RestoreCodeText " + code);
            app.Do("tap Submit");
        }

        [Fact]
        public void RestoreCode_EmptyIsRefused_ThenPastOrderShowsCheckResults()
        {
            using var app = OpenCheckPage();
            OpenRestorePopup(app);
            // Entering an empty field submits it; the alert's OK then leaves the popup open for a
            // second attempt.
            Assert.Contains("Restore code is too short.", app.Do("enter RestoreCodeText"));
            app.Do("tap OK");
            app.Do("type RestoreCodeText x3pl 8w4n");   // normalised by the popup
            var screen = app.Do("tap Submit");
            // After normalisation this is the same code that the other tests type as X3PL8W4N, so
            // it restores a passing check.
            Assert.Contains("Check result: PASS", screen);
            Assert.Contains("Verify VIN", screen);
        }

        [Fact]
        public void RestoreCode_UnknownCode_SaysInvalid()
        {
            using var app = OpenCheckPage();
            RestoreWithCode(app, "NOTACODE");
            // RestoreWithCode drops the screen returned by Submit, so the message is read from
            // app.Screen.
            Assert.Contains("The restore code submitted is not valid.", app.Screen);
        }

        [Fact]
        public void BuyBasicCheck_Unpaid_EndsCancelled()
        {
            using var app = OpenCheckPage("PX21ZTO");
            Assert.Contains("Basic Check  £2.99", app.Screen);
            // With the default store nothing is paid, so confirming the purchase leads to the
            // cancelled message.
            Assert.Contains("Purchase Vehicle Check?", app.Do("tap BasicPurchaseButton"));
            Assert.Contains("has been cancelled", app.Do("tap OK"));
        }

        // Paid store (tests only): the app's PurchaseManager and Calrira take the check purchase as far as
        // Calrira's own verification, which has no server here; no check is delivered.
        [Fact]
        public void BuyAdvancedCheck_Paid_StopsAtCalriraVerification()
        {
            // PlayStore.Current is static and shared by every session in the process; the finally
            // block restores a plain store even when an assertion fails.
            PlayStore.Current = new PaidPlayStore();
            try
            {
                using var app = OpenCheckPage("GN09HBW");
                app.Do("tap AdvancedPurchaseButton");
                var screen = app.Do("tap OK");
                Assert.Contains("purchase interrupted", screen);
                Assert.DoesNotContain("Check result:", screen);
            }
            finally
            {
                PlayStore.Current = new PlayStore();
            }
        }

        [Fact]
        public void VerifyVin_WrongThenRightVin()
        {
            using var app = OpenCheckPage();
            RestoreWithCode(app, "X3PL8W4N");
            app.Do("type VINText WRONGVIN123");
            // The first wrong-VIN tap reports the attempts remaining, and the second reports the
            // mismatch.
            Assert.Contains("remaining", app.Do("tap Verify VIN"));
            Assert.Contains("does not match", app.Do("tap Verify VIN"));
            app.Do("tap OK");
            app.Do("type VINText W0LPD6EA8GG104517");
            app.Do("tap Verify VIN");
            // The match message is checked on the screen after the second tap.
            Assert.Contains("The VIN matches the vehicle registration", app.Do("tap Verify VIN"));
        }

        [Fact]
        public void ShareReportAndSupport_UseTheRestoredCheck()
        {
            using var app = OpenCheckPage();
            RestoreWithCode(app, "X3PL8W4N");
            // Share and support texts are built from the restored check: the make, model and VRM,
            // then the report type.
            Assert.Contains("GalveTor Advanced Check for VAUXHALL ASTRA SRI VRM: LM16KTR", app.Do("tap Share report"));
            Assert.Contains("GalveTor Report Type: Advanced", app.Do("tap VehicleCheckSupportButton"));
        }

        [Fact]
        public void FinanceCallAndSalvageImages_FromRestoredChecks()
        {
            using var app = OpenCheckPage("WR13VLP");
            RestoreWithCode(app, "S7LV2WRQ");           // salvage check with one auction record, no vehicle check yet
            Assert.Contains("CAT N", app.Screen);
            Assert.DoesNotContain("error occurred", app.Screen);
            // The salvage record's auction lot opens as a link that carries the registration.
            Assert.Contains("[open] https://auctions.example/lot/WR13VLP", app.Do("tap View Vehicle Images"));
            RestoreWithCode(app, "F9NC4WRX");           // advanced check with outstanding finance
            Assert.Contains("NORTHWAY MOTOR FINANCE", app.Screen);
            // The finance company's phone number opens as a tel: link.
            Assert.Contains("[open] tel:01632960123", app.Do("tap 01632960123"));
            // Two backs leave the check and details pages, so that a new registration can be
            // searched.
            app.Do("back");
            app.Do("back");
            app.Do("type VehicleRegText PX21ZTO");
            app.Do("tap SearchButton");
            Assert.DoesNotContain("Salvage Report Details", app.Do("tap Vehicle check"));   // another vehicle's page
        }

        [Fact] // a premium user's check page offers the discounted level; the example is the advanced one
        public void ExampleReport_ShowsSampleCheck()
        {
            // The body runs inside NotesKit.AsPremiumUser.
            Jobs.Notes.NotesKit.AsPremiumUser(() =>
            {
                using var app = OpenCheckPage();
                var screen = app.Do("tap Example report");
                Assert.Contains("=== ExampleVehicleCheckPage", screen);
                Assert.Contains("Written off: True", screen);
            });
        }

        [Fact]
        public void Links_TempCoverTermsAndMileageTab()
        {
            using var app = OpenCheckPage();
            RestoreWithCode(app, "X3PL8W4N");
            // The temporary insurance link carries the vehicle's registration as its query.
            Assert.Contains("[open] https://www.tempcover.example/quote?reg=LM16KTR", app.Do("tap Temporary insurance"));
            Assert.Contains("[open] https://www.galvetor.example/terms", app.Do("tap Terms of service"));
            Assert.Contains("Save Money", app.Do("tap Premium discount"));
            // After the discount page, two backs return to the check page, where the Mileage tab
            // is tapped.
            app.Do("back");
            app.Do("back");
            Assert.Contains("[MileageDataPage]", app.Do("tap Mileage"));
        }
    }
}
