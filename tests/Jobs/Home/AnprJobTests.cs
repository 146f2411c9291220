/*
 * Drives number-plate recognition from the home page through an AppSession, where each command
 * returns the screen text that the asserts search. A text file named as a photo, whose text holds
 * the plate or plates, is handed to the app before the ANPR button is tapped. Every test starts
 * from HomeSession.Start so pages and flags from earlier sessions do not carry over.
 */
using System.IO;
using GalveTor.Tests.Kit;
using Xunit;

namespace GalveTor.Tests.Jobs.Home
{
    // ANPR: a photo is sent to the server, the plate read back is searched.
    public class AnprJobTests
    {
        /// <summary>
        /// The file goes in the directory that holds app.Data, so it belongs to this session, and
        /// the full path is what the "photo" command expects.
        /// </summary>
        static string Photo(AppSession app, string name, string text)
        {
            var path = Path.Combine(Path.GetDirectoryName(app.Data), name);
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void Anpr_PhotoWithOnePlate_ShowsTheVehicleThenItsTabs()
        {
            using var app = HomeSession.Start();
            app.Do("photo " + Photo(app, "car.jpg", "rear view LM16KTR"));
            app.Do("tap ANPR");
            // Only the first ANPR use in a session shows tips, which must be dismissed with OK
            // before the popup appears.
            var screen = app.Do("tap OK");                                     // first-use tips
            Assert.Contains("=== ANPRPopup ===", screen);
            Assert.Contains("VAUXHALL", screen);
            Assert.Contains("tabs: [VehicleDetailsPage]", app.Do("tap ViewANPRButton"));
        }

        [Fact]
        public void Anpr_PhotoWithTwoPlates_UserChoosesOne()
        {
            using var app = HomeSession.Start();
            app.Do("photo " + Photo(app, "two.jpg", "LM16KTR and PX21ZTO"));
            app.Do("tap ANPR");
            var screen = app.Do("tap OK");
            Assert.Contains("Multiple registrations were detected", screen);
            // With two plates read back, the choice list is tapped by the second plate's prefix,
            // and the popup then shows that vehicle's make.
            screen = app.Do("tap PX21");
            Assert.Contains("=== ANPRPopup ===", screen);
            Assert.Contains("BMW", screen);
        }

        [Fact]
        public void Anpr_AfterThreeFreeUses_StopsAtThePremiumGate()
        {
            using var app = HomeSession.Start();
            var photo = Photo(app, "car.jpg", "PX21ZTO");
            // Three uses each reach the popup and are closed before the next; the fourth tap of
            // ANPR hits the limit. Tips appear only when i is 0, the first use.
            for (int i = 0; i < 3; i++)
            {
                app.Do("photo " + photo);
                var s = app.Do("tap ANPR");
                if (i == 0) s = app.Do("tap OK");
                Assert.Contains("=== ANPRPopup ===", s);
                app.Do("tap Close");
            }
            Assert.Contains("You have reached your free usage limit", app.Do("tap ANPR"));
            Assert.Contains("PremiumUpgradePage", app.Do("tap View Details"));
        }
    }
}
