using GalveTor.Tests.Jobs.Account;
using GalveTor.Tests.Kit;
using Xunit;

namespace GalveTor.Tests.Jobs.Vehicle
{
    // The vehicle tabs run as a user drives them: LM16KTR has MOT failures and
    // advisories, YX74NPD has no MOT history, WR13VLP has a mileage anomaly.
    public class VehicleJobTests
    {
        [Fact] // the summary tab opens after a search; road tax shows the calculated rate
        public void Summary_ThenRoadTax_ShowsRate()
        {
            using var app = VehicleKit.Start();
            var s = VehicleKit.Search(app, "LM16KTR");
            Assert.Contains("tabs: [VehicleDetailsPage] MOT History", s);
            Assert.DoesNotContain("error occurred", s);
            Assert.Contains("label: Tax due: 01 Jun 2027 • " + (new System.DateTime(2027, 6, 1) - System.DateTime.Today).Days + " days", s);
            Assert.Contains("label: Expires: 02 May 2027", s);
            Assert.Contains("Rate: £160", app.Do("tap Road tax"));
        }

        [Fact] // an EV without MOT history: the MOT tab shows no data and offers the DVSA check
        public void VehicleWithoutMot_ShowsNoMotData_CheckOnlineOpensDvsa()
        {
            using var app = VehicleKit.Start();
            Assert.DoesNotContain("error occurred", VehicleKit.Search(app, "YX74NPD"));
            Assert.Contains("No MOT Data", app.Do("tap MOT History"));
            Assert.Contains("[open] https://www.check-mot-history.example/", app.Do("tap Check Online"));
        }

        [Fact] // MOT details carousel; book a service
        public void Mot_OpensDetailsCarousel()
        {
            using var app = VehicleKit.Start();
            VehicleKit.Search(app, "LM16KTR");
            var s = app.Do("tap MOT");
            Assert.Contains("=== MotDetailsPage", s);
            Assert.Contains("Offside front brake pipe excessively corroded", s);
            Assert.Contains("[open] https://www.whocanfixmycar.example/", app.Do("tap Book MOT / Service"));
        }

        [Fact] // the premium and login gate (nothing opens), the vehicle-check page
        public void StolenCheck_StopsAtGate_VehicleCheckOpens()
        {
            using var app = VehicleKit.Start();
            VehicleKit.Search(app, "LM16KTR");
            var s = app.Do("tap Stolen check");
            Assert.Contains("=== VehicleDetailsPage", s);
            Assert.DoesNotContain("popup over", s);
            Assert.Contains("=== VehicleCheckPage", app.Do("tap Vehicle check"));
        }

        [Fact] // unpaid purchase of a detailed spec ends cancelled with the app's message
        public void DetailedSpec_Unpaid_EndsCancelled()
        {
            using var app = VehicleKit.Start();
            VehicleKit.Search(app, "LM16KTR");
            Assert.Contains("Purchase Detailed Spec?", app.Do("tap DetailedVehicleSpecButton"));
            Assert.Contains("has been cancelled", app.Do("tap OK"));
        }

        [Fact] // restore offers the restore code sheet
        public void RestorePurchase_OffersRestoreCode()
        {
            using var app = VehicleKit.Start();
            VehicleKit.Search(app, "LM16KTR");
            Assert.Contains("Use Restore Code", app.Do("tap Restore purchase"));
            Assert.Contains("=== RestorePopup", app.Do("tap Use Restore Code"));
            app.Do("type RestoreCodeText X3PL8W4N");
            var s = app.Do("tap Submit");   // the restored check shows the status panel
            Assert.Contains("Taxed", s);
            Assert.Contains("Expires: 02 May 2027", s);
        }

        [Fact] // a member's quick quote (logged in), shown on the quote page
        public void InsuranceQuote_Member_ShowsQuote()
        {
            using var app = VehicleKit.Start();
            AccountKit.LoggedIn(app, "quote10@example.net", "Pass!word9");
            for (int i = 0; i < 4 && !app.Screen.Contains("=== HomePage"); i++) app.Do("back");
            VehicleKit.Search(app, "LM16KTR");
            app.Do("tap Insurance quote");
            app.Do("type Email quote10@example.net");
            app.Do("tap ConfusedMemberGetQuoteButton");
            app.Do("tap Cancel");                                  // the buttons work again after a cancel
            Assert.Contains("Get Quote", app.Do("tap ConfusedMemberGetQuoteButton"));
            app.Do("tap Get Quote");
            var s = app.Do("screen");
            for (int i = 0; i < 20 && !s.Contains("Quotes from £"); i++) { System.Threading.Thread.Sleep(500); s = app.Do("screen"); }   // the app polls after 5 s
            Assert.Contains("Quotes from £", s);
        }

        [Fact] // a quote without an e-mail is refused; a guest is referred to the partner
        public void InsuranceQuote_WithoutEmailIsRefused_GuestGoesToPartner()
        {
            using var app = VehicleKit.Start();
            VehicleKit.Search(app, "LM16KTR");
            Assert.Contains("=== InsuranceQuotePage", app.Do("tap Insurance quote"));
            Assert.Contains("Please enter your Confused.com email address.", app.Do("tap ConfusedMemberGetQuoteButton"));
            app.Do("tap OK");
            Assert.Contains("[open] https://www.confused.example/car-insurance", app.Do("tap Get a quote as a guest"));
        }

        [Fact] // a quote announced by push is collected by its id when the quote page shows
        public void InsuranceQuote_DeliveredByPush_IsCollected()
        {
            using var app = VehicleKit.Start();
            AccountKit.LoggedIn(app, "push10@example.net", "Pass!word9");
            for (int i = 0; i < 4 && !app.Screen.Contains("=== HomePage"); i++) app.Do("back");
            VehicleKit.Search(app, "LM16KTR");
            app.Do("tap MOT History");
            app.Do("tap LM16 KTR");                      // to the garage: the app registers for push
            app.Do("tap VehicleDetailsPage");
            app.Do("tap Insurance quote");
            app.Do("type Email push10@example.net");
            var s = app.Do("tap ConfusedMemberGetQuoteButton");   // registered for push: no "Get Quote" question
            for (int i = 0; i < 20 && !s.Contains("notify you when it is ready"); i++) { System.Threading.Thread.Sleep(500); s = app.Do("screen"); }
            Assert.Contains("notify you when it is ready", s);
            app.Do("tap OK");
            string id = "";
            for (int i = 0; i < 20 && id == ""; i++, System.Threading.Thread.Sleep(500))   // the quote request runs in the background
                id = System.Text.RegularExpressions.Regex.Match(System.IO.File.ReadAllText(System.IO.Path.Combine(app.Server.StateDir, "db.json")), "\"Id\":\\s*\"([^\"]+)\",\\s*\"Reg\":\\s*\"LM16KTR\"").Groups[1].Value;
            s = app.Do("push {\"title\":\"Quick Quote\",\"message\":\"Ready\",\"type\":\"confused-quickquote\",\"success\":\"true\",\"reg\":\"LM16KTR\",\"id\":\"" + id + "\"}");
            Assert.Contains("Quotes from £", s);
        }

        [Fact] // a reminder notification's popup leads to the products page
        public void ReminderPopup_TaxVehicle_OpensProductsPage()
        {
            using var app = VehicleKit.Start();
            VehicleKit.Search(app, "LM16KTR");
            app.Do("tap MOT History");
            app.Do("tap LM16 KTR");                      // in the garage: its reminders can fire
            var intent = new Android.Content.Intent(Android.App.Application.Context, typeof(GalveTor.Droid.LocalNotificationReceiver));
            intent.PutExtra("id", "1");
            intent.PutExtra("title", "GalveTor");
            intent.PutExtra("message", "LM16KTR tax due in 5 days");
            intent.PutExtra(Constants.NOTIFICATION_KEY_TYPE, ((int)NotificationTypeEnum.ReminderForTax).ToString());
            intent.PutExtra(Constants.NOTIFICATION_KEY_VRM, "LM16KTR");
            new GalveTor.Droid.LocalNotificationReceiver().OnReceive(Android.App.Application.Context, intent);
            Assert.Contains("Tax Reminder", app.Do("notification"));
            Assert.Contains("=== ProductsAndServicesPage", app.Do("tap Tax vehicle"));
        }

        [Fact] // external checks copy the registration first
        public void ExternalChecks_CopyRegistrationThenOpen()
        {
            using var app = VehicleKit.Start();
            VehicleKit.Search(app, "LM16KTR");
            var s = app.Do("tap Insurance check");
            Assert.Contains("[clipboard] LM16KTR", s);
            Assert.Contains("[open] https://www.askmid.example/", s);
            Assert.Contains("[open] https://www.ulez-check.example/", app.Do("tap ULEZ check"));
        }

        [Fact] // products and services page and its links
        public void ProductsAndServices_OpensLinks()
        {
            using var app = VehicleKit.Start();
            VehicleKit.Search(app, "LM16KTR");
            Assert.Contains("=== ProductsAndServicesPage", app.Do("tap Products and services"));
            Assert.Contains("[open] https://www.gov.uk/vehicle-tax", app.Do("tap Tax your vehicle"));
        }

        [Fact] // tyres, share
        public void Tyres_AndShare()
        {
            using var app = VehicleKit.Start();
            VehicleKit.Search(app, "LM16KTR");
            Assert.Contains("=== TyreDataPage", app.Do("tap Tyres"));
            app.Do("back");
            Assert.Contains("[share] title:GalveTor subject: uri:https://www.galvetor.example/search/LM16KTR", app.Do("tap ShareButton"));
        }

        [Fact] // drawer to the insurance page, promo popup, premium upsell
        public void Drawer_Promo_PremiumUpsell()
        {
            using var app = VehicleKit.Start();
            VehicleKit.Search(app, "LM16KTR");
            Assert.Contains("=== VehicleDetailsNavDrawerPopup", app.Do("tap Menu"));
            Assert.Contains("=== InsuranceQuotePage", app.Do("tap Car insurance"));
            app.Do("back");
            app.Do("tap Menu");
            Assert.Contains("=== PromoPopup", app.Do("tap winter-checks"));
            Assert.Contains("[open] https://www.galvetor.example/winter", app.Do("tap View"));
            Assert.Contains("=== PremiumUpgradePage", app.Do("tap Premium features"));
        }

        [Fact] // statistics, per-test detail
        public void MotHistory_InsightsAndTestDetail()
        {
            using var app = VehicleKit.Start();
            VehicleKit.Search(app, "LM16KTR");
            app.Do("tap MOT History");
            var s = app.Do("tap MOT Data Insights");
            Assert.Contains("No. of MOTs: 10", s);
            Assert.Contains("Fail: 2", s);
            Assert.Contains("=== MotDetailsPage \"MOT History\"", app.Do("tap Fail Test Date:   28 Apr 2026"));
        }

        [Fact] // mileage table and anomaly, row to MOT detail
        public void Mileage_ShowsDiscrepancy_RowOpensMotDetail()
        {
            using var app = VehicleKit.Start();
            VehicleKit.Search(app, "WR13VLP");
            var s = app.Do("tap MileageDataPage");
            Assert.Contains("Mileage discrepancy", s);
            Assert.Contains("33,240 miles below average (average 92,170 miles)", s);   // 13 years at 7,090 against 58,930
            Assert.Contains("55,210 -26,260", s);
            Assert.Contains("=== MotDetailsPage \"Mileage Data\"", app.Do("tap 17 Jun 2025"));
        }
    }
}
