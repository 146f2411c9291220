/*
 * Opens the info page from the home page and follows its rows: version text, release history,
 * premium, logs and feedback by email, the install id, sharing and the policy link. Mail, share
 * and open actions show up as text in the returned screen.
 */
using GalveTor.Tests.Kit;
using Xunit;

namespace GalveTor.Tests.Jobs.Home
{
    // The info page and the release notes.
    public class InfoJobTests
    {
        /// <summary>
        /// The info icon has no other label, so it is tapped by its glyph text.
        /// </summary>
        const string InfoIcon = "\uF05A";

        [Fact]
        public void Info_ShowsVersion_ReleaseNotesAndPremium()
        {
            using var app = HomeSession.Start();
            Assert.Contains("Version 1.0.0 Build", app.Do("tap " + InfoIcon));
            Assert.Contains("=== VersionPage", app.Do("tap Release history"));
            Assert.Contains("PremiumUpgradePage", app.Do("tap Premium"));
        }

        [Fact]
        public void Info_LogsByEmail_CopyInstallId_ShareAndLinks()
        {
            using var app = HomeSession.Start();
            app.Do("tap " + InfoIcon);
            app.Do("tap Send logs");
            Assert.Contains("subject:GalveTor - Log Data", app.Do("tap Send Email"));
            Assert.Contains("subject:GalveTor - Feedback", app.Do("tap Send feedback"));
            // This row first shows a dialog; its OK runs the intent, whose name appears in the
            // screen text, and the second OK closes what follows.
            app.Do("tap App launch settings");                              // the server's generic intent
            Assert.Contains("APPLICATION_DETAILS_SETTINGS", app.Do("tap OK"));
            app.Do("tap OK");
            Assert.Contains("copied to clipboard", app.Do("tap Install id"));
            Assert.Contains("[share] title:GalveTor", app.Do("tap Share the app"));
            Assert.Contains("[open] https://www.galvetor.example/privacy", app.Do("tap Privacy policy"));
        }
    }
}
