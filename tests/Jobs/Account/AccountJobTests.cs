/*
 * Drives the account screens end to end through an AppSession. Its Do runs one text command and
 * returns the screen text that the assertions search. Each test starts with AccountKit.Start,
 * which returns the app to a logged-out home page. Mail links are opened from the files the server
 * replacement writes. A second device is played by direct HTTP calls, so server-side effects are
 * checked without the UI.
 */
using GalveTor.Tests.Kit;
using Xunit;

namespace GalveTor.Tests.Jobs.Account
{
    // The account jobs, run from the home page's account button against the server replacement.
    public class AccountJobTests
    {
        /// <summary>
        /// Accepted by the sign-up form, and shared so that every login in these tests matches the
        /// stored account.
        /// </summary>
        const string Password = "Abc!12345";

        [Fact]
        public void SignUpAndLogIn_RejectsMalformedEmailAndWeakPassword_ThenLogsIn()
        {
            using var app = AccountKit.Start();
            // An address with no suffix after the domain is refused with an alert; OK closes it
            // and leaves the form open for the fields typed next.
            Assert.Contains("Please enter a valid email address.", AccountKit.SignUp(app, "anna@example", Password));
            app.Do("tap OK");
            app.Do("type EmailEntry anna@example.com");
            app.Do("type PasswordEntry abcdefg");
            // abcdefg is seven lowercase letters, so the reply names the length and uppercase
            // rules it breaks but not the lowercase rule it meets.
            var s = app.Do("tap Sign up");
            Assert.Contains("min 8 characters", s);
            Assert.Contains("uppercase letter", s);
            Assert.DoesNotContain("lowercase letter", s);
            app.Do("tap OK");
            app.Do("type PasswordEntry " + Password);
            Assert.Contains("Verify Account", app.Do("tap Sign up"));
            app.Do("tap OK");
            // Login fails until the verify link is opened; the last Log in types nothing, so the
            // form must keep both fields after Retry.
            Assert.Contains("Your account has not been verified", AccountKit.LogIn(app, "anna@example.com", Password));
            app.Do("tap Retry");
            AccountKit.OpenMailLink(app, "anna@example.com", "verifyEmail");
            Assert.Contains("MarketingPreferencesPopup", app.Do("tap Log in"));
        }

        [Fact]
        public void ForgottenPassword_NeedsEmail_ThenMailsResetLink()
        {
            using var app = AccountKit.Start();
            AccountKit.SignUp(app, "bob@example.org", Password);
            app.Do("tap OK");
            app.Do("tap Log in");
            Assert.Contains("Please enter your email address to reset your password", app.Do("tap Forgotten password"));
            app.Do("tap OK");
            app.Do("type EmailEntry bob@example.org");
            app.Do("tap Forgotten password");
            Assert.Contains("Please check your email", app.Do("tap Reset Password"));
            app.Do("tap OK");
            // OpenMailLink fills the link's NEW_PASSWORD placeholder with the escaped new
            // password, so opening the link sets the password on the server.
            Assert.Contains("password has been changed", AccountKit.OpenMailLink(app, "bob@example.org", "resetPassword", "New!pass77"));
            app.Do("type PasswordEntry New!pass77");
            app.Do("tap Log in");
            app.Do("tap Subscribe to all");
            Assert.Contains("UserLoginLabel: bob@example.org", AccountKit.CloseMarketingPrompts(app));
        }

        [Fact]
        public void LogOut_AllOtherDevices_ThenThisDevice()
        {
            using var app = AccountKit.Start();
            AccountKit.LoggedIn(app, "anna@example.com", Password);
            // A second session made by posting to /rest/login; SessionAccepted probes it on
            // /rest/marketingPrefs, which replies Success only for a live session.
            var other = AccountKit.OtherDeviceCookie(app, "anna@example.com", Password);
            Assert.True(AccountKit.SessionAccepted(app, other));
            app.Do("tap Log out");
            Assert.Contains("All other devices have been logged out", app.Do("tap All other devices"));
            // All other devices must end that session while this device stays logged in, which is
            // why Log out is offered again below.
            Assert.False(AccountKit.SessionAccepted(app, other));
            app.Do("tap OK");
            app.Do("tap Log out");
            Assert.Contains("You have successfully logged out", app.Do("tap This device"));
            Assert.Contains("button: Sign up", app.Do("tap OK"));
        }

        [Fact]
        public void DeleteAccount_AfterTwoConfirmations_DeletesAndLogsOut()
        {
            using var app = AccountKit.Start();
            AccountKit.LoggedIn(app, "bob@example.org", Password);
            app.Do("tap Delete account");
            app.Do("tap Yes, proceed");
            Assert.Contains("Account Deleted", app.Do("tap Delete"));
            Assert.Contains("You have successfully logged out", app.Do("tap OK"));
            // A new server login with the old credentials must fail: the reply has no AuthCookie
            // value, so the helper returns null.
            Assert.Null(AccountKit.OtherDeviceCookie(app, "bob@example.org", Password));
        }

        [Fact]
        public void MarketingPrompt_NeedsABox_ThenSavesChoice()
        {
            using var app = AccountKit.Start();
            AccountKit.SignUp(app, "anna@example.com", Password);
            app.Do("tap OK");
            AccountKit.OpenMailLink(app, "anna@example.com", "verifyEmail");
            AccountKit.LogIn(app, "anna@example.com", Password);
            // Saving with no box ticked is refused; one ticked partner box is enough to save.
            Assert.Contains("To receive reminders by email", app.Do("tap Save selected"));
            app.Do("tap OK");
            app.Do("tap CheckBoxPartnerPromotions");
            app.Do("tap Save selected");
            AccountKit.CloseMarketingPrompts(app);
            var s = app.Do("tap Privacy settings");
            Assert.Contains("switch ThirdPartyMarketingSwitch: on", s);
            Assert.Contains("switch GalveTorEmailReminderSwitch: off", s);
        }

        [Fact]
        public void PrivacySettings_SwitchIsKeptOnServer()
        {
            using var app = AccountKit.Start();
            AccountKit.LoggedIn(app, "bob@example.org", Password);
            Assert.Contains("switch LocationMarketingSwitch: off", app.Do("tap Privacy settings"));
            app.Do("tap LocationMarketingSwitch");
            app.Do("back");
            // The switch starts off for a new account; after leaving and reopening the page it
            // must read on.
            Assert.Contains("switch LocationMarketingSwitch: on", app.Do("tap Privacy settings"));
        }

        [Fact]
        public void BackupRestore_Unpaid_StopsAtPremiumGate()
        {
            using var app = AccountKit.Start();
            AccountKit.OpenProfile(app);
            Assert.Contains("You have discovered a premium feature!", app.Do("tap Backup & restore"));
        }

        [Fact]
        public void BackupAutoBackupAndRestore_AsPremiumUser_GoThroughServer()
        {
            AccountKit.AsPremiumUser(() =>
            {
                // The session is created and disposed inside the callback, so all of it runs as a
                // premium user.
                using var app = AccountKit.Start();
                app.Do("tap OK"); // Calrira's purchase server is out of reach: verification interrupted
                AccountKit.LoggedIn(app, "anna@example.com", Password);
                app.Do("back");
                app.Do("type VehicleRegText LM16KTR");
                app.Do("tap SearchButton");
                app.Do("tap MOT History");
                // Tapping the plate adds the vehicle to the garage, so the backup below has
                // something to save.
                app.Do("tap LM16 KTR");
                app.Do("back");
                AccountKit.OpenProfile(app);
                Assert.Contains("Enabled", app.Do("tap Backup & restore"));
                Assert.Contains("Disabled", app.Do("tap SwitchAutoBackup"));
                app.Do("tap Backup Garage");
                // Backup and restore each need an OK before their success message appears.
                Assert.Contains("Garage backup successful", app.Do("tap OK"));
                Assert.Contains("Last backup:", app.Do("tap OK"));
                app.Do("tap Restore Garage");
                Assert.Contains("Restore from backup successful", app.Do("tap OK"));
            });
        }

        [Fact]
        public void RestorePremium_Unpaid_FindsNoPurchase()
        {
            using var app = AccountKit.Start();
            AccountKit.OpenProfile(app);
            Assert.Contains("Premium not found in purchase history", app.Do("tap Restore premium"));
        }

        [Fact]
        public void LegalAndPremiumLinks_OpenPagesAndBrowser()
        {
            using var app = AccountKit.Start();
            AccountKit.OpenProfile(app);
            // Legal links open in the browser, which the host reports as an [open] line with the
            // URL; Premium features stays in the app.
            Assert.Contains("[open] " + Constants.VS_TOS, app.Do("tap Terms of service"));
            Assert.Contains("[open] " + Constants.VS_PRIVACY, app.Do("tap Privacy policy"));
            Assert.Contains("=== PremiumUpgradePage", app.Do("tap Premium features"));
        }
    }
}
