/*
 * Smoke test: an AppSession searches a known registration, and the returned screen must show the
 * vehicle details page.
 */
using GalveTor.Tests.Kit;
using Xunit;

namespace GalveTor.Tests.Jobs
{
    public class SearchSmokeTest
    {
        [Fact]
        public void Search_KnownRegistration_ShowsVehicleDetails()
        {
            using var app = new AppSession();
            app.Do("type VehicleRegText LM16KTR");
            var screen = app.Do("tap SearchButton");
            Assert.Contains("VehicleDetailsPage", screen);
        }
    }
}
