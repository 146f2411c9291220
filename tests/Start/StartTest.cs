/*
 * Starts the program through the Android host with no backend server and checks that the first
 * screen is the home page, showing the registration entry and a disabled search button.
 */
using System;
using System.IO;
using Xunit;

namespace GalveTor.Tests.Start
{
    // The program's start: MainApplication, SplashActivity, then MainActivity loads the app (stubs/AndroidHost).
    public class StartTest
    {
        [Fact]
        public void Start_ShowsHomePageWithRegistrationEntry()
        {
            var data = Path.Combine(Path.GetTempPath(), "galvetor-start-" + Guid.NewGuid().ToString("N"));
            // Statics left by earlier sessions in this process are cleared first, so this start
            // opens fresh.
            Kit.AppSession.ResetAppStatics();
            var host = new AndroidHost.Host();
            try
            {
                var screen = host.Start("--data", data, "--set", Constants.STORAGE_KEY_FOR_BASE_URL + "=http://127.0.0.1:9");

                Assert.Contains("=== HomePage", screen);
                Assert.Contains("entry VehicleRegText", screen);
                Assert.Contains("button SearchButton: Search (disabled)", screen);
            }
            finally
            {
                // The host is stopped even when an assertion fails.
                host.Stop();
            }
        }
    }
}
