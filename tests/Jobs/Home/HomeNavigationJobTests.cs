/*
 * Checks the home page's exits other than search: the garage, the account page, the notice after
 * an update and the hidden developer console. Each test starts from a fresh HomeSession.
 */
using GalveTor.Tests.Kit;
using Xunit;

namespace GalveTor.Tests.Jobs.Home
{
    // The other ways out of the home page.
    public class HomeNavigationJobTests
    {
        [Fact]
        public void Home_OpensGarageAndAccount_NoPremiumBadgeWhenUnpaid()
        {
            using var app = HomeSession.Start();
            Assert.DoesNotContain("PREMIUM", app.Screen.ToUpperInvariant());
            Assert.Contains("=== GaragePage", app.Do("tap MyGarageButton"));
            app.Do("back");
            var screen = app.Do("tap Log in");
            Assert.Contains("=== ProfilePage", screen);
            Assert.Contains("Sign up", screen);
        }

        [Fact]
        public void Home_AfterAnUpdate_ShowsTheNewVersionNotice()
        {
            // Storing an older version under the app's version key before start makes the app
            // treat this run as an update, so the popup is on the first screen.
            using var app = HomeSession.Start("--set", Constants.STORAGE_KEY_FOR_APP_VERSION + "=0.9.0");
            Assert.Contains("=== NewVersionPopup ===", app.Screen);
        }

        [Fact]
        public void Home_DeveloperConsole_OnlyAfterTheCodeIsTypedAndTheLogoTapped()
        {
            using var app = HomeSession.Start();
            app.Do("type VehicleRegText NEWVERS");
            // Order matters here: NEWVERS is ignored until DEVMODE has been typed and the logo
            // tapped, so this first tap shows that the gate holds.
            Assert.DoesNotContain("New Version Set", app.Do("tap ImageLogo"));     // not in dev mode
            app.Do("type VehicleRegText DEVMODE");
            Assert.Contains("DEV MODE ENABLED", app.Do("tap ImageLogo"));
            app.Do("type VehicleRegText NEWVERS");
            Assert.Contains("New Version Set", app.Do("tap ImageLogo"));
        }
    }
}
