/*
 * Exercises the garage screens through AppSession commands, building each garage by searching
 * registrations and tapping their plates via GarageKit.AddByPlateTap. Unpaid tests check that
 * premium entries stop at the premium gate; the paid ones run inside NotesKit.AsPremiumUser, which
 * resets the premium state afterwards. Assertions read the returned screen text, and Order parses
 * the listed registrations out of it to check the sort orders.
 */
using System;
using System.IO;
using GalveTor.Tests.Jobs.Notes;
using GalveTor.Tests.Kit;
using Xunit;

namespace GalveTor.Tests.Jobs.Garage
{
    // The garage, its swipe options, its drawer and the pages behind it.
    public class GarageJobTests
    {
        /// <summary>
        /// Tap commands naming buttons by an icon character: Menu opens the drawer, More opens a
        /// swiped row's extra options and Bin its delete.
        /// </summary>
        const string Menu = "tap \uf0c9", More = "tap \uf141", Bin = "tap \uf2ed";

        /// <summary>
        /// Arguments come in pairs: the registration typed into the search, then the plate text,
        /// with its space, that is tapped to add it. The helper ends on the garage page.
        /// </summary>
        static AppSession GarageWith(params string[] regsAndPlates)
        {
            var app = new AppSession();
            for (int i = 0; i < regsAndPlates.Length; i += 2) GarageKit.AddByPlateTap(app, regsAndPlates[i], regsAndPlates[i + 1]);
            app.Do("tap MyGarageButton");
            return app;
        }

        // Vehicles added by a plate tap are listed, refreshed on first showing, and kept across a restart.
        [Fact]
        public void VehiclesAddedByPlateTap_AreKeptAcrossRestart()
        {
            using var app = GarageWith("LM16KTR", "LM16 KTR", "PX21ZTO", "PX21 ZTO");
            Assert.Contains("LM16 KTR UK VAUXHALL ASTRA SRI 2016", app.Screen);
            Assert.Contains("PX21 ZTO UK BMW 320D M SPORT 2021", app.Screen);
            // The first showing refreshes the new vehicles, so the update stamp is today's date in
            // dd MMM yyyy form.
            Assert.Contains("Garage updated: " + DateTime.Now.ToString("dd MMM yyyy"), app.Screen);

            // Restart hands the data folder to a new host process; listing both vehicles and
            // opening one there shows the garage was stored, not only held in memory.
            var output = GarageKit.Restart(app, "tap MyGarageButton", "tap PX21 ZTO");
            Assert.Contains("LM16 KTR UK VAUXHALL", output);
            Assert.Contains("=== VehicleDetailsPage ===", output);
        }

        // Pull to refresh, then the swipe options: sell, share, update, delete.
        [Fact]
        public void SwipeOptions_SellShareAndDelete()
        {
            using var app = GarageWith("LM16KTR", "LM16 KTR", "PX21ZTO", "PX21 ZTO");
            Assert.Contains("Select Update Option...", app.Do("tap pull to refresh"));
            Assert.Contains("Garage updated", app.Do("tap All Vehicles"));

            // Each option is reached from a fresh swipe of the PX21 row.
            app.Do("swipe PX21");
            var sold = app.Do("tap Sell");
            // Sell copies the registration, without its space, to the clipboard and opens a
            // buyer's site in the browser.
            Assert.Contains("PX21ZTO copied to clipboard", sold);
            Assert.Contains("[open] https://www.webuyanycar", sold);

            app.Do("swipe PX21");
            Assert.Contains("Vehicle Options", app.Do(More));
            Assert.Contains("[share]", app.Do("tap Share Vehicle"));

            app.Do("swipe PX21");
            Assert.Contains("Delete PX21ZTO?", app.Do(Bin));
            var after = app.Do("tap Delete");
            Assert.DoesNotContain("PX21 ZTO", after);
            Assert.Contains("LM16 KTR", after);
        }

        // Unpaid: each premium row of the garage stops at the premium gate.
        [Fact]
        public void PremiumRows_StopAtThePremiumGate()
        {
            using var app = GarageWith("LM16KTR", "LM16 KTR");
            app.Do(Menu);
            Assert.Contains("Garage management is a premium feature", app.Do("tap Garage statistics"));
            // Two backs return to where the next premium entry can be reached.
            app.Do("back"); app.Do("back");
            Assert.Contains("Adding photos is a premium feature", app.Do("tap Add photo"));
            app.Do("back"); app.Do("back");
            app.Do("swipe LM16"); app.Do(More);
            // Add Nickname answers with an alert popup rather than a gate page.
            Assert.Contains("=== DisplayAlertPopup ===", app.Do("tap Add Nickname"));
            app.Do("back"); app.Do("back");
            Assert.Contains("=== PremiumUpgradePage ===", app.Do("tap View Premium Features"));
        }

        // Garage settings (search switch, help popup) and the garage search.
        [Fact]
        public void Settings_ShowSearch_WhichFiltersTheGarage()
        {
            using var app = GarageWith("LM16KTR", "LM16 KTR", "PX21ZTO", "PX21 ZTO");
            app.Do(Menu);
            app.Do("tap Settings");
            // Turning the search switch on gives the garage a search bar once settings close;
            // typing BMW there keeps PX21 and drops LM16.
            Assert.Contains("switch SwitchDisplaySearch: on", app.Do("tap SwitchDisplaySearch"));
            var help = app.Do("tap Help");
            Assert.Contains("Search shows the garage search bar", help);
            Assert.Contains("Expanded view shows the photo and nickname", help);
            app.Do("back");
            app.Do("tap Close");
            var found = app.Do("type Search BMW");
            Assert.Contains("PX21 ZTO", found);
            Assert.DoesNotContain("LM16 KTR", found);
        }

        // Paid: statistics, reminders due, the sort orders of the drawer and the manual order.
        [Fact]
        public void Premium_StatisticsRemindersAndSort()
        {
            NotesKit.AsPremiumUser(() =>
            {
                // Vehicles from 2009, 2016 and 2021, as the age and sort checks imply, so each
                // sort order gives a different arrangement.
                using var app = GarageWith("LM16KTR", "LM16 KTR", "PX21ZTO", "PX21 ZTO", "GN09HBW", "GN09 HBW");
                app.Do(Menu);
                var stats = app.Do("tap Garage statistics");
                Assert.Contains("Total Vehicles:\nlabel: 3", stats);
                Assert.Contains("Oldest Vehicle", stats);
                // Ages follow the calendar: the 2009 vehicle reads the current year minus 2009,
                // followed by YRS.
                Assert.Contains((DateTime.Now.Year - 2009) + " YRS", stats);
                Assert.Contains((DateTime.Now.Year - 2021) + " YRS", stats);
                Assert.Contains("Add a purchase price", stats);
                app.Do("back");

                app.Do(Menu);
                var reminders = app.Do("tap Reminders");
                Assert.Contains("BMW 320D M SPORT Tax due in 30 days on 01 Mar 2027", reminders);
                Assert.True(reminders.IndexOf("PX21 ZTO") < reminders.IndexOf("LM16 KTR"));
                app.Do("back");

                Assert.Equal(new[] { "GN09", "LM16", "PX21" }, Order(SortBy(app, "Year (Old - New)")));
                Assert.Equal(new[] { "PX21", "LM16", "GN09" }, Order(SortBy(app, "Year (New - Old)")));
                Assert.Equal(new[] { "PX21", "GN09", "LM16" }, Order(SortBy(app, "Make (A - Z)")));
                // For SORN first only the head of the list is asserted; the rest of its order is
                // left open.
                Assert.Equal("GN09", Order(SortBy(app, "SORN Vehicles First"))[0]);
                app.Do("tap SortButton");                  // manual order
                // In manual order, dropping LM16 on GN09, which is then at the top, moves LM16
                // first; the next SortButton tap leaves manual order and returns the screen Order
                // reads.
                app.Do("drag LM16 KTR to GN09 HBW");
                Assert.Equal("LM16", Order(app.Do("tap SortButton"))[0]);
            });
        }

        // Paid: nickname (an empty one is not shown), photo, notes and plate transfer popups' checks.
        [Fact]
        public void Premium_NicknamePhotoNotesAndPlateTransfer()
        {
            NotesKit.AsPremiumUser(() =>
            {
                using var app = GarageWith("LM16KTR", "LM16 KTR", "PX21ZTO", "PX21 ZTO");
                var photo = Path.Combine(app.Data, "car.png");
                // The file only has to exist for the picker; the photo command hands its path to
                // the host, and Select Image reports it picked.
                File.WriteAllBytes(photo, new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
                app.Do("photo " + photo);
                Assert.Contains("Make a selection", app.Do("tap Add photo"));
                Assert.Contains("[media] picked", app.Do("tap Select Image"));

                app.Do("swipe LM16"); app.Do(More); app.Do("tap Add Nickname");
                app.Do("type Nickname Family car");
                Assert.Contains("LM16 KTR UK VAUXHALL ASTRA SRI 2016 Family car", app.Do("back"));
                app.Do("swipe LM16"); app.Do(More); app.Do("tap Add Nickname");
                // A nickname command with nothing after it sets an empty nickname, which must take
                // Family car off the row.
                app.Do("type Nickname ");
                Assert.DoesNotContain("Family car", app.Do("back"));

                app.Do("swipe PX21"); app.Do(More);
                Assert.Contains("no compatible vehicles", app.Do("tap Plate Transfer"));
                app.Do("tap OK");
                app.Do("swipe PX21"); app.Do(More);
                Assert.Contains("no free text notes", app.Do("tap View Free Text Notes"));
            });
        }

        // Paid: archived vehicles are listed, reordered, opened, updated, shared, deleted and put back in the garage.
        [Fact]
        public void Premium_ArchivedVehicles()
        {
            // Rows of the archive list open their options with this icon instead of More.
            const string ArchiveMore = "tap \uf105";
            NotesKit.AsPremiumUser(() =>
            {
                using var app = GarageWith("LM16KTR", "LM16 KTR", "PX21ZTO", "PX21 ZTO");
                // Archive Vehicle is tapped twice for each vehicle: once in the options and once
                // on what that tap opens.
                foreach (var reg in new[] { "LM16", "PX21" }) { app.Do("swipe " + reg); app.Do(More); app.Do("tap Archive Vehicle"); app.Do("tap Archive Vehicle"); }
                app.Do(Menu);
                var archive = app.Do("tap Archived vehicles");
                Assert.Contains("LM16KTR VAUXHALL ASTRA SRI", archive);
                Assert.Contains("PX21ZTO BMW 320D M SPORT", archive);
                app.Do("tap SortButton");
                app.Do("drag PX21ZTO to LM16KTR");
                var sorted = app.Do("tap SortButton");
                Assert.True(sorted.IndexOf("PX21ZTO") < sorted.IndexOf("LM16KTR"));

                app.Do("swipe LM16KTR"); app.Do(ArchiveMore);
                Assert.Contains("Vehicle Updated", app.Do("tap Update Tax & MOT"));
                app.Do("tap OK");
                app.Do("swipe LM16KTR"); app.Do(ArchiveMore);
                Assert.Contains("[share] title:GalveTor subject: uri:https://www.galvetor.example/garage/LM16KTR?utm_source=app&utm_medium=share&utm_content=archive", app.Do("tap Share Vehicle"));
                Assert.Contains("=== VehicleDetailsPage ===", app.Do("tap LM16KTR"));
                app.Do("back");

                var photo = Path.Combine(app.Data, "car.png");
                File.WriteAllBytes(photo, new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
                app.Do("photo " + photo);
                // The car icon starts the photo picker for the archived vehicle; once a photo is
                // set, VehiclePhoto offers View Image.
                app.Do("tap " + FontAwesome.FontAwesomeIcons.Car);
                app.Do("tap Select Image");
                app.Do("tap VehiclePhoto");
                Assert.Contains("=== ViewImagePopup ===", app.Do("tap View Image"));
                app.Do("tap Close");

                app.Do("swipe LM16KTR"); app.Do(ArchiveMore); app.Do("tap Add Nickname");
                // The toolbar button opens the notes for editing and saves them on its second tap;
                // the saved text is then read back through View Free Text Notes.
                app.Do("tap EditSaveToolbarButton");
                app.Do("type Notes Cambelt done at 60k");
                app.Do("tap EditSaveToolbarButton");
                app.Do("back");
                app.Do("swipe LM16KTR"); app.Do(ArchiveMore);
                var notes = app.Do("tap View Free Text Notes");
                Assert.Contains("=== VehicleNotesPopup ===", notes);
                Assert.Contains("Cambelt done at 60k", notes);
                app.Do("back");

                app.Do("swipe PX21ZTO");
                // Deleting PX21ZTO from the archive needs a Yes; unarchiving LM16KTR then empties
                // the archive and puts it back in the garage.
                Assert.Contains("Delete vehicle from Archive?", app.Do(Bin));
                Assert.DoesNotContain("PX21ZTO", app.Do("tap Yes"));
                app.Do("swipe LM16KTR"); app.Do(ArchiveMore); app.Do("tap Unarchive Vehicle");
                Assert.Contains("Archive Empty", app.Do("tap Yes"));
                Assert.Contains("LM16 KTR UK VAUXHALL", app.Do("back"));
            });
        }

        /// <summary>
        /// Opens the drawer's Sort list and applies the named order, returning the garage screen
        /// for Order.
        /// </summary>
        static string SortBy(AppSession app, string order)
        {
            app.Do(Menu);
            app.Do("tap Sort");
            return app.Do("tap " + order);
        }

        // The garage rows' registrations, top to bottom.
        static string[] Order(string screen)
        {
            var regs = new System.Collections.Generic.List<string>();
            foreach (var line in screen.Split('\n'))
                if (line.StartsWith("tappable: ") && line.Length > 14 && line.Substring(14, 1) == " " && line.Contains(" UK ")) regs.Add(line.Substring(10, 4));
            return regs.ToArray();
        }
    }
}
