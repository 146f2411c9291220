using System;
using GalveTor.Converters;
using GalveTor.Tests.Kit;
using Xamarin.Forms;
using Xunit;

namespace GalveTor.Tests.Jobs.Garage
{
    // The rules the garage rows rest on: due-date colours of the reminder tabs and the tax tab,
    // the custom reminder tab text and whether a nickname is shown.
    public class GarageRuleTests
    {
        static object Convert(IValueConverter c, object value) => c.Convert(value, typeof(object), null, null);

        [Fact]
        public void DueDateColours_RedWhenPast_AmberWithin30Days_GreenLater()
        {
            using var app = new AppSession();   // the app's colour resources
            Color Res(string key) => (Color)Application.Current.Resources[key];
            var tab = new GarageTabBackgroundColour();
            Assert.Equal(Res("StatusRed"), Convert(tab, DateTime.Today.AddDays(-1)));
            Assert.Equal(Res("StatusAmber"), Convert(tab, DateTime.Today));
            Assert.Equal(Res("StatusAmber"), Convert(tab, DateTime.Now.AddDays(29)));
            Assert.Equal(Res("StatusGreen"), Convert(tab, DateTime.Now.AddDays(31)));
            Assert.Equal(Color.FromHex("#F8F9F9"), Convert(tab, null));
            Assert.Equal(Color.Gray, Convert(new GarageTabTextColour(), null));
            Assert.Equal(Color.White, Convert(new GarageTabTextColour(), DateTime.Today));

            // Tax is due the day before its due date; no date but not taxed for road use (SORN) is green.
            var tax = new GarageTaxBackgroundColour();
            VelmeVikModel Taxed(DateTime? due, bool sorn = false) => new VelmeVikModel { VehicleDetails = new VehicleDetails { TaxDueDate = due, NotTaxedForOnRoadUse = sorn } };
            Assert.Equal(Res("StatusRed"), Convert(tax, Taxed(DateTime.Today)));
            Assert.Equal(Res("StatusAmber"), Convert(tax, Taxed(DateTime.Today.AddDays(1))));
            Assert.Equal(Res("StatusGreen"), Convert(tax, Taxed(DateTime.Today.AddDays(40))));
            Assert.Equal(Res("StatusGreen"), Convert(tax, Taxed(null, true)));
            Assert.Equal(Color.FromHex("#9AA4AA"), Convert(tax, Taxed(null)));
        }

        [Theory]
        [InlineData(null, "CUST")]
        [InlineData("", "CUST")]
        [InlineData("mot", "MOT")]
        [InlineData("Oil change", "OIL ")]
        public void CustomReminderTab_ShowsFirstFourLettersUppercase(string text, string shown)
        {
            Assert.Equal(shown, Convert(new GarageCustomReminderText(), text));
        }

        [Fact]
        public void EmptyNickname_IsNotShown()
        {
            Assert.Equal(false, Convert(new DisplayNicknameConverter(), ""));
            Assert.Equal(true, Convert(new DisplayNicknameConverter(), "Family car"));
        }
    }
}
