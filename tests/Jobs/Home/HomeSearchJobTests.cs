/*
 * Types registrations into the home entry and checks the app's own replies: cleaning of the typed
 * text, the too-short, disabled, bad-format and not-found messages, and the typo suggestions. Each
 * step reads the screen text that AppSession returns after the command.
 */
using GalveTor.Tests.Kit;
using Xunit;

namespace GalveTor.Tests.Jobs.Home
{
    // Searching from the home page as the user types.
    public class HomeSearchJobTests
    {
        [Fact]
        public void Search_TypedRegistration_IsCleanedAndOpensVehicleTabs()
        {
            using var app = HomeSession.Start();
            // Lower case with a space comes back as LM16KTR, so the entry upper-cases and drops
            // spaces as the user types.
            Assert.Contains("entry VehicleRegText: \"LM16KTR\"", app.Do("type VehicleRegText lm16 ktr"));
            var screen = app.Do("tap SearchButton");
            Assert.Contains("tabs: [VehicleDetailsPage]", screen);
            app.Do("back");                                                 // the app clears the entry
            // With the entry empty after back, pressing enter gives the length message instead of
            // running a search.
            Assert.Contains("Vehicle registration is too short", app.Do("enter VehicleRegText"));
        }

        [Fact]
        public void Search_EmptyMalformedAndUnknown_ShowTheAppsOwnMessages()
        {
            using var app = HomeSession.Start();
            // Nothing has been typed yet, so the tap only reports the disabled button.
            Assert.Contains("is disabled", app.Do("tap SearchButton"));       // empty entry
            app.Do("type VehicleRegText ABC!!");
            Assert.Contains("Invalid Registration Format", app.Do("tap SearchButton"));
            // The format alert must be dismissed before the next search can be typed.
            app.Do("tap OK");
            app.Do("type VehicleRegText ZZ99ZZZ");
            var screen = app.Do("tap SearchButton");
            Assert.Contains("There are no details returned from DVLA or DVSA", screen);
            Assert.Contains("ZZ99ZZZ", screen);
        }

        [Fact]
        public void Search_TypoWithSuggestions_UserPicksTheCorrectedPlate()
        {
            using var app = HomeSession.Start();
            app.Do("type VehicleRegText GNO9HBW");
            // GNO9HBW fails the syntax with a letter O where a digit belongs; the alert offers the
            // swapped plate as a button that opens its tabs.
            Assert.Contains("GNO9HBW is not a valid UK registration", app.Do("tap SearchButton"));
            Assert.Contains("tabs: [VehicleDetailsPage]", app.Do("tap Search GN09HBW"));
            app.Do("back");
            app.Do("type VehicleRegText B0B1");
            app.Do("tap SearchButton");
            // B0B1 has several valid readings, so the alert leads to a list in
            // RegistrationResolverPopup showing them formatted with a space.
            var screen = app.Do("tap alternatives");
            Assert.Contains("=== RegistrationResolverPopup ===", screen);
            Assert.Contains("BOB 1", screen);
        }
    }
}
