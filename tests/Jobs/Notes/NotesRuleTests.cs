/*
 * Opens the notes of LM16KTR as a premium user and reads back the alarms the garage save
 * scheduled, checking how many days before each due date they fall and at what hour.
 */
using System;
using System.Linq;
using GalveTor.Tests.Kit;
using Xunit;

namespace GalveTor.Tests.Jobs.Notes
{
    // The reminder schedule the garage save builds (VelmeVikService.CreateOrReplaceNotifications).
    public class NotesRuleTests
    {
        [Fact]
        public void ReminderTimes_PremiumUser_ThirtyFourteenSevenOneAndZeroDaysBeforeInTheMorning()
        {
            NotesKit.AsPremiumUser(() =>
            {
                using var app = NotesKit.Start();
                NotesKit.OpenNotesOfGarageVehicle(app, "LM16KTR", "LM16 KTR");
                var tax = NotesKit.Alarms(app).Where(a => a.Message.Contains("tax due")).ToList();
                // The alarms come back sorted by time, so the tax reminders fall 30, 14, 7, 1 and
                // 0 days before 1 June 2027, each in the morning between 7 and 11.
                Assert.Equal(new[] { 30, 14, 7, 1, 0 }, tax.Select(a => (new DateTime(2027, 6, 1) - a.When.Date).Days));
                Assert.All(tax, a => Assert.InRange(a.When.Hour, 7, 11));
                // The MOT reminders use the same five offsets.
                Assert.Equal(5, NotesKit.Alarms(app).Count(a => a.Message.Contains("MOT expires")));
            });
        }
    }
}
