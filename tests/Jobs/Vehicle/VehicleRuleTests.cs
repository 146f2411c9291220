/*
 * Checks the vehicle-tab rules by building pages and converters straight from models made by
 * VehicleKit, without tapping through screens. Each test fills a VelmeVikModel, hands it to a page
 * or converter and asserts the values that page exposes. The RunningApp fixture starts the program
 * once for the whole class so that application resources exist when pages and converters are
 * built, and no test navigates that session.
 */
using System;
using System.Globalization;
using System.Linq;
using GalveTor.Converters;
using GalveTor.Tests.Kit;
using Xamarin.Forms;
using Xunit;

namespace GalveTor.Tests.Jobs.Vehicle
{
    // The program runs once for these tests: the pages read the application's resources when built
    // (started as a new process finds it, see VehicleKit.Start).
    public sealed class RunningApp : IDisposable
    {
        /// <summary>
        /// xUnit creates this once before the first test of the class and disposes it after the
        /// last; VehicleKit.Start first clears the leftover push registration and startup cache.
        /// </summary>
        public AppSession App { get; } = VehicleKit.Start();
        public void Dispose() => App.Dispose();
    }

    // The rules the vehicle tabs rest on, through the pages' own code: the road-tax rate (VehicleTaxPage),
    // the MOT statistics (MotHistoryPage), the mileage analysis and its anomalies (MileageDataPage) and
    // the converters the MOT pages bind with.
    public class VehicleRuleTests : IClassFixture<RunningApp>
    {
        /// <summary>
        /// The fixture is requested only so that the app is running; no test uses the session
        /// itself, hence the discard.
        /// </summary>
        public VehicleRuleTests(RunningApp app) { _ = app; }

        /// <summary>
        /// Each expected monthly amount is the rate times 1.05 divided by 12, rounded to pence:
        /// £160 gives 168 / 12 = £14, and £725 gives 761.25 / 12 = 63.4375, so £63.44.
        /// </summary>
        [Theory]
        [InlineData("PETROL", "128", "2016-05-12", "£160", "£14")]    // Mar 2001 - Mar 2017, band D (121-130 g/km)
        [InlineData("PETROL", "100", "2016-05-12", "£0", "N/A")]      // band A (up to 100 g/km)
        [InlineData("GAS BI-FUEL", "374", "2009-07-01", "£725", "£63.44")] // alternative fuel, band M (over 255 g/km)
        [InlineData("DIESEL", "118", "2021-03-26", "£190", "£16.63")] // from April 2017: flat standard rate
        [InlineData("ELECTRICITY", "0", "2024-11-05", "£0", "£0")]    // from April 2017, zero emission
        public void TaxRate_FollowsRegistrationDateFuelAndCo2(string fuel, string co2, string registered, string rate, string monthly)
        {
            var page = new VehicleTaxPage(VehicleKit.Car(fuel, co2, DateTime.Parse(registered)));
            Assert.Equal(rate, page.Rate);
            Assert.Equal(monthly, page.DirectDebitMonthly);
        }

        [Fact]
        public void TaxRate_HistoricVehicleIsExempt_UnknownYearIsAnError()
        {
            var old = VehicleKit.Car("PETROL", "250", new DateTime(1970, 1, 1));
            Assert.True(new VehicleTaxPage(old).IsHistoricExempt);
            Assert.Equal("£0", new VehicleTaxPage(old).Rate);
            // The empty string stays empty, because Car swaps in the registration year only for a
            // null year; with no year the page reports Error.
            Assert.Equal("Error", new VehicleTaxPage(VehicleKit.Car("PETROL", "128", new DateTime(2016, 5, 12), year: "")).Rate);
        }

        [Fact]
        public void MotStatistics_CountPassesAdvisedFailuresAndPassRate()
        {
            var vdm = VehicleKit.Car("PETROL", "128", new DateTime(2016, 5, 12));
            // The list is newest first, as the server sends it; the two 2026 entries are a failure
            // followed five days later by a pass.
            vdm.VehicleMotData.AddRange(new[]
            {
                VehicleKit.Test("2026-05-03", true, 71420, advisories: 3),
                VehicleKit.Test("2026-04-28", false, 71398, advisories: 1, failures: 3),
                VehicleKit.Test("2025-04-30", true, 63015),
                VehicleKit.Test("2024-05-02", true, 54870),
            });
            var page = new MotHistoryPage { Vdm = vdm };
            Assert.Equal(4, page.TotalNumberOfMOTs);
            Assert.Equal(2, page.TotalNumberOfPassedMOTs);     // passed without advisories
            Assert.Equal(1, page.TotalNumberOfAdvisedMOTs);
            Assert.Equal(1, page.TotalNumberOfFailedMOTs);
            // That is 3 advisories on the latest pass plus 1 on the failure; all 3 failures come
            // from the one failed test.
            Assert.Equal(4, page.TotalNumberOfAdvisories);
            Assert.Equal(3, page.TotalNumberOfFailures);
            // Three of the four tests passed, counting the pass with advisories, so the rate is
            // 75; building the text with string.Format makes the expected decimal separator follow
            // the current culture.
            Assert.Equal(string.Format("{0:F2} %", 75.0), page.MOTPassRate);
        }

        [Fact]
        public void Mileage_LowerReadingIsADiscrepancy_RetestAtSameMileageCountsOnce()
        {
            var vdm = VehicleKit.Car("PETROL", "114", new DateTime(2013, 6, 21));
            vdm.VehicleMotData.AddRange(new[]
            {
                VehicleKit.Test("2025-06-17", true, 55210),
                VehicleKit.Test("2024-06-14", true, 81470),
                VehicleKit.Test("2023-06-16", true, 74300),
                VehicleKit.Test("2023-06-15", false, 74300, failures: 1),
            });
            var page = new MileageDataPage { Vdm = vdm };
            // Vdm is set first and then the analysis runs; the rows, averages and discrepancy flag
            // asserted below are read after this call.
            page.InitialiseMileagePage();

            Assert.True(page.MileageDiscrepancy);
            Assert.Equal(3, page.TableData.Count);   // the failed test and its retest at the same reading are one row
            // Rows run oldest first: 74,300 for the failed test and its retest, then 81,470 for
            // +7,170, then 55,210 for 55,210 − 81,470 = −26,260, the drop behind
            // MileageDiscrepancy.
            Assert.Equal(new[] { 0d, 7170d, -26260d }, page.TableData.Select(r => r.NumericDifference));
            Assert.StartsWith("-", page.TableData[2].Difference.Trim());
        }

        [Fact]
        public void Mileage_AverageAgainstTheUkAverage()
        {
            var vdm = VehicleKit.Car("PETROL", "128", new DateTime(2016, 5, 12));
            vdm.VehicleMotData.AddRange(new[] { VehicleKit.Test("2026-05-03", true, 71420), VehicleKit.Test("2025-04-30", true, 63015) });
            var page = new MileageDataPage { Vdm = vdm };
            page.InitialiseMileagePage();

            Assert.False(page.MileageDiscrepancy);
            Assert.Equal(string.Format("{0:N0}", 7142), page.AverageMileage);            // 71,420 miles over 10 years
            Assert.Equal(string.Format("{0:N0}", 70900), page.AverageAnnualMileage);     // 10 years of the 7,090 UK average
            Assert.Equal(" above average ", page.AverageAnnualMileageString);
            // 71,420 against 70,900 leaves 520 miles above, which matches the above-average text.
            Assert.Equal(520, page.MileageAboveBelowAverageCalculation);
        }

        [Fact]
        public void MotConverters_StatusColourAndTestNumber()
        {
            var pass = VehicleKit.Test("2025-04-30", true, 1);
            var advised = VehicleKit.Test("2025-04-30", true, 1, advisories: 1);
            var fail = VehicleKit.Test("2025-04-30", false, 1, failures: 1);
            // These resources come from the app the fixture started, so the colours are compared
            // as they are stored there.
            var res = Application.Current.Resources;
            var culture = CultureInfo.InvariantCulture;

            var status = new MotDataStatusConverter();
            Assert.Equal("Pass", status.Convert(pass, typeof(string), null, culture));
            Assert.Equal("Fail", status.Convert(fail, typeof(string), null, culture));

            var colour = new MotDataColourConverter();
            Assert.Equal(res["StatusGreen"], colour.Convert(pass, typeof(Color), null, culture));
            Assert.Equal(res["StatusAmber"], colour.Convert(advised, typeof(Color), null, culture));
            Assert.Equal(res["StatusRed"], colour.Convert(fail, typeof(Color), null, culture));

            var number = new MotNumberConverter();
            pass.MotNumber = 731054886210;
            // The twelve-digit test number is shown in groups of four; once MotReference is set,
            // the converter returns the reference instead.
            Assert.Equal("7310 5488 6210", number.Convert(pass, typeof(string), null, culture));
            pass.MotReference = "REF-1";
            Assert.Equal("REF-1", number.Convert(pass, typeof(string), null, culture));

            var opposite = new GetOppositeBooleanValue();
            Assert.Equal(false, opposite.Convert(true, typeof(bool), null, culture));
            // A null input gives null, not a flipped value.
            Assert.Null(opposite.Convert(null, typeof(bool), null, culture));
        }
    }
}
