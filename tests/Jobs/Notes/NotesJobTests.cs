/*
 * Reaches the Notes tab of a garage vehicle through NotesKit and checks reminder switches, dates
 * and the local alarms the app schedules. Premium rows stop a free user at the upgrade page.
 * Premium users edit insurance and breakdown details and use the lease mileage tracker.
 * NotesKit.Start clears the singletons first, and AsPremiumUser swaps the store for the premium
 * tests and restores it after.
 */
using System;
using System.Linq;
using GalveTor.Tests.Kit;
using Xunit;

namespace GalveTor.Tests.Jobs.Notes
{
    // The Notes tab of a garage vehicle and the lease mileage tracker, driven as a user.
    public class NotesJobTests
    {
        [Fact]
        public void MotAndTaxReminders_FreeUser_SetClearAndScheduleLocalNotifications()
        {
            using var app = NotesKit.Start();
            app.Do("type VehicleRegText LM16KTR");
            app.Do("tap SearchButton");
            // LM16KTR is only searched, not yet in the garage, so its notes tab has no contact
            // buttons.
            var searched = app.Do("tap VehicleNotesPage");                 // not in the garage, nothing saved
            Assert.DoesNotContain("button: Call", searched);
            Assert.DoesNotContain("button: Website", searched);
            Assert.DoesNotContain("toolbar:", searched);                    // a free user has no edit
            app.Do("back");
            // Tapping the plate on the MOT History tab adds the vehicle to the garage, and its
            // reminder dates come from the vehicle data.
            var s = NotesKit.OpenNotesOfGarageVehicle(app, "LM16KTR", "LM16 KTR");
            Assert.Contains("switch SwitchMot: on", s);
            Assert.Contains("date MotDatePicker: 2027-05-02", s);
            Assert.Contains("date TaxDatePicker: 2027-06-01", s);
            // Exactly one alarm must name the MOT date. Its trigger on 27 April is 5 days before 2
            // May, in the morning between 7 and 11 o'clock.
            var mot = Assert.Single(NotesKit.Alarms(app), a => a.Message.Contains("MOT expires in 5 days on 02 May 2027"));
            Assert.Equal(new DateTime(2027, 4, 27), mot.When.Date);
            Assert.InRange(mot.When.Hour, 7, 11);

            // Tapping the MOT row toggles its switch.
            Assert.Contains("switch SwitchMot: off", app.Do("tap MOT"));
            app.Do("tap VehicleDetailsPage"); // leaving the tab saves the garage and re-schedules
            var alarms = NotesKit.Alarms(app);
            Assert.DoesNotContain(alarms, a => a.Message.Contains("MOT"));
            // After the garage is saved, the MOT alarm is gone while the tax alarm five days
            // before 1 June is still scheduled.
            Assert.Contains(alarms, a => a.Message.Contains("tax due in 5 days on 01 Jun 2027"));

            app.Do("tap VehicleNotesPage");
            // Coming back to the tab, the switch was saved off, and a tap turns it on again.
            Assert.Contains("switch SwitchMot: on", app.Do("tap MOT"));
        }

        [Fact]
        public void PremiumRows_FreeUser_StopAtThePremiumGate()
        {
            using var app = NotesKit.Start();
            NotesKit.OpenNotesOfGarageVehicle(app, "LM16KTR", "LM16 KTR");
            // Each row tapped leads to the upgrade page. One back closes it and a second returns
            // to the notes page, which the assert checks before the next row.
            foreach (var target in new[] { "MotDateTap", "Insurance", "Purchased", "VehiclePhoto", "Lease mileage tracker" })
            {
                var s = app.Do("tap " + target);
                Assert.Contains("(popup over PremiumUpgradePage)", s);
                app.Do("back");
                Assert.Contains("=== VehicleNotesPage ===", app.Do("back"));
            }
        }

        [Fact]
        public void PastReminderDates_ScheduleNoNotification()
        {
            using var app = NotesKit.Start();
            var s = NotesKit.OpenNotesOfGarageVehicle(app, "GN09HBW", "GN09 HBW"); // MOT expired, tax due date passed
            Assert.Contains("switch SwitchMot: on", s);
            // The MOT date is read from the screen line for the picker, taking the text after ":
            // ".
            var motDate = DateTime.Parse(s.Split('\n').First(l => l.Contains("date MotDatePicker:")).Split(": ")[1]);
            Assert.True(motDate < DateTime.Today);
            // Both dates are past, so no alarm exists even though the MOT switch is on.
            Assert.Empty(NotesKit.Alarms(app));
        }

        [Fact]
        public void NotesEdit_PremiumUser_ShowsInsuranceMileageLimitAndCallsProvider()
        {
            NotesKit.AsPremiumUser(() =>
            {
                using var app = NotesKit.Start();
                NotesKit.OpenNotesOfGarageVehicle(app, "LM16KTR", "LM16 KTR");
                app.Do("tap EditSaveToolbarButton");
                app.Do("type start 71420");
                app.Do("type limit 8000");
                app.Do("type InsuranceContactNoEntry 01234567890");
                Assert.Contains("label: 79,420", app.Do("tap EditSaveToolbarButton")); // 71,420 at policy start + 8,000 allowed
                Assert.Contains("tel:01234567890", app.Do("tap Call"));
                app.Do("tap EditSaveToolbarButton");
                app.Do("type BreakdownCost 50");
                app.Do("tap ClearBreakdownDetails");
                Assert.Contains("entry BreakdownCost: \"\"", app.Do("tap Yes"));     // the cost is cleared with the rest
            });
        }

        [Fact]
        public void LeaseMileageTracker_PremiumUser_ProjectsMileageAndTakesAnEmptyReading()
        {
            NotesKit.AsPremiumUser(() =>
            {
                using var app = NotesKit.Start();
                NotesKit.OpenNotesOfGarageVehicle(app, "LM16KTR", "LM16 KTR");
                app.Do("tap Lease mileage tracker");
                app.Do("tap Edit");
                app.Do("tap Yes");
                // Starting 100 days ago makes the elapsed days exactly 100 for the rate below.
                var start = DateTime.Today.AddDays(-100);
                app.Do("type LeaseMileageStartDatePicker " + start.ToString("yyyy-MM-dd"));
                app.Do("type LeaseMileageTerm 24");
                app.Do("type LeaseMileageAllowance 10,000");
                app.Do("type LeaseMileageExcessCharge 0.10");
                app.Do("type InitialLeaseMileage 1000");
                // 4,000 minus the initial 1,000 gives 3,000 miles driven in those 100 days.
                var s = app.Do("type CurrentLeaseMileage 4000");

                // 3,000 miles in 100 days = 30 a day over the whole lease; allowance 24/12 x 10,000 = 20,000.
                int predicted = 30 * (start.AddMonths(24) - start).Days;
                // The allowance for 24 months is 20,000 miles, and 20,000 minus the 3,000 driven
                // leaves 17,000.
                Assert.Contains("RemainingMileageLabel: 17,000 miles", s);
                Assert.Contains($"PredictedMileageLabel: {predicted:N0} miles", s);
                Assert.Contains($"PredictedExcessMileageLabel: {predicted - 20000:N0} miles", s);
                // The excess is charged at 0.10 a mile and shown in currency format.
                Assert.Contains($"PredictedExcessCostLabel: {(predicted - 20000) * 0.10:C}", s);
                // 3,050 miles over 100 days projects a total that is truncated to a whole number
                // of miles.
                s = app.Do("type CurrentLeaseMileage 4050");                      // 30.5 a day
                Assert.Contains($"PredictedMileageLabel: {(int)(30.5 * (start.AddMonths(24) - start).Days):N0} miles", s);

                // An empty reading sets the labels to zero instead of failing.
                s = app.Do("type CurrentLeaseMileage ");
                Assert.Contains("MileageLabel: 0 miles", s);
                Assert.Contains("PredictedMileageLabel: 0 miles", s);
            });
        }
    }
}
