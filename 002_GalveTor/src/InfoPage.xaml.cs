/*
 * Backs an information page whose buttons mostly log an analytics event and then hand off to
 * email, a browser, an app store, the share sheet, the clipboard or device settings. The page is
 * its own binding context, so the XAML reads VersionBuild and InstallId directly. VersionBuild
 * raises change notification through SetField, while InstallId is read fresh from local storage on
 * every get. Several handlers take their target from the tapped Button's CommandParameter, so the
 * XAML must supply a string there. Popups, email, page display and premium details come from
 * BaseContentPage helpers, and platform services are resolved from the Ninject kernel at each use.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Microsoft.AppCenter.Analytics;
using System.Collections.Generic;
using Ninject;

namespace GalveTor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InfoPage : BaseContentPage
    {
        /// <summary>
        /// Backing field for VersionBuild; assign through the property so bindings are notified.
        /// </summary>
        private string _VersionBuild;

        public string VersionBuild
        {
            get { return _VersionBuild; }
            // The name passed to SetField must match the property name, or bound labels will not
            // refresh.
            set { SetField(ref _VersionBuild, value, "VersionBuild"); }
        }

        /// <summary>
        /// Has no backing field: each read resolves ILocalStorageService and looks up the install
        /// id key, passing an empty string as the default for a missing key.
        /// </summary>
        public string InstallId
        {
            get 
            {
                try
                {
                    return NinjectKernel.Instance.kernel.Get<ILocalStorageService>().getValueAsString(Constants.STORAGE_KEY_INSTALL_ID, "");
                }
                catch (Exception ex)
                {
                    // Any failure while resolving the service or reading the value is logged and
                    // turned into an empty string, so neither the binding nor InstallIdTapped sees
                    // an exception.
                    Services.Logger.Log("InfoPage:InstallId exception: " + ex.Message);
                }
                return "";
            }
        }

        public InfoPage(string _versionBuild)
        {
            InitializeComponent();

            // Only Android overrides the title here; other platforms keep the title set elsewhere.
            if (Device.RuntimePlatform.Equals("Android"))
            {
                Title = "Home";
            }

            VersionBuild = _versionBuild;

            // This is set after VersionBuild, so the bindings read the version value when they
            // attach.
            BindingContext = this;
        }

        void SendFeedback(object sender, EventArgs e)
        {
            Services.AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_INFO_PAGE_ACTION, new Dictionary<string, string> { { "What", "Send Feedback" } });

            // The button's CommandParameter becomes the email subject, and the body starts empty.
            SendEmail((string)((Button)sender).CommandParameter, "");
        }

        async void JoinBeta(object sender, EventArgs e)
        {
            // The prompt text depends on the platform and is reused in the email body, which tells
            // the recipient which store account the address belongs to.
            string platform = Device.RuntimePlatform.Equals("iOS") ?
                "Please enter your Apple App Store email address below to join beta testing." :
                "Please enter your Google Play Store email address below to join beta testing.";

            string emailAddress = await DisplayUserEntryPopup("Beta Testing", platform, "Email Address", String.Empty, 100, Keyboard.Email, "Next");

            // A null or empty entry ends the handler without an alert or an email.
            if (emailAddress == null || emailAddress == string.Empty)
            {
                return;
            }

            if (emailAddress.Length > 5 && emailAddress.Contains("@"))
            {
                // Waits 250 ms between the entry popup returning and composing the email.
                await Task.Delay(250);

                // The body is a newline, the prompt text and a colon, a blank line, and then the
                // entered address.
                SendEmail("Beta Testing", "\n" + platform + ":\n\n" + emailAddress);
            }
            else
            {
                await DisplayAlertPopup("GalveTor", "Please enter a valid email address.", "OK", null, null);
            }
        }

        void SendLogs(object sender, EventArgs e)
        {
            Services.AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_INFO_PAGE_ACTION, new Dictionary<string, string> { { "What", "Send Logs" } });

            // The body begins with the current local time, formatted by the current culture,
            // followed by a blank line.
            AlertSendEmail("GalveTor", "Are you sure you want to send all log data?", "Log Data", "GalveTor Logs " + DateTime.Now.ToString() + "\n\n", true);
        }
     
        async void OpenURL(object sender, EventArgs e)
        {
            // The CommandParameter must be a string. A different type makes this cast throw, and a
            // missing one gives a null url.
            string url = (string)((Button)sender).CommandParameter;

            Services.AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_INFO_PAGE_ACTION, new Dictionary<string, string> { { "What", "Open URL" } });

            await Utility.ViewURL(url, false);
        }

        async void OpenSocialMedia(object sender, EventArgs e)
        {
            // The app URI and the web fallback stay null for any parameter other than the three
            // recognised values, which sends the handler to the error branch below.
            string SocialUri = null;
            string DefaultURL = null;
            string what = "UNKNOWN SOCIAL ACTION";

            string client = (string)((Button)sender).CommandParameter;
            // Separate ifs rather than else-if; the three values differ, so at most one matches.
            // The parameter must be non-null for Equals to be called.
            if (client.Equals("FACEBOOK"))
            {
                what = "Open Facebook";
                SocialUri = "fb://profile/1092808714098652";
                DefaultURL = Constants.VS_FACEBOOK;
            }
            if (client.Equals("TWITTER"))
            {
                what = "Open Twitter";
                SocialUri = "twitter://user?user_id=745369644551249920";
                DefaultURL = Constants.VS_TWITTER;
            }
            if (client.Equals("INSTAGRAM"))
            {
                what = "Open Instagram";
                SocialUri = "instagram://user?username=galvetorapp";
                DefaultURL = Constants.VS_INSTAGRAM;
            }

            // The event is logged even for an unrecognised parameter, with "UNKNOWN SOCIAL ACTION"
            // as its value.
            Services.AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_INFO_PAGE_ACTION, new Dictionary<string, string> { { "What", what } });

            if (SocialUri != null && DefaultURL != null)
            {
                // Prefers the installed app through its URI scheme and opens the web page in the
                // browser when no handler is available.
                if (await Launcher.CanOpenAsync(new Uri(SocialUri)))
                {
                    await Launcher.OpenAsync(new Uri(SocialUri));
                }
                else
                {
                    await Utility.ViewURL(DefaultURL, false);
                }
            }
            else
            {
                // An unrecognised parameter offers to email logs under the subject "Social Media
                // Error" instead of navigating.
                AlertSendEmail("GalveTor", "Sorry, an error occurred\n\nPlease contact us", "Social Media Error", "GalveTor Logs " + DateTime.Now.ToString() + "\n\n", true);
            }
        }

        async void OpenAppStoreReview(object sender, EventArgs e)
        {
            Services.AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_INFO_PAGE_ACTION, new Dictionary<string, string> { { "What", "Open App Store Review" } });

            // On iOS the review URI is opened directly, without a CanOpenAsync check.
            if (Device.RuntimePlatform == "iOS")
            {
                await Launcher.OpenAsync(new Uri("itms-apps://itunes.apple.com/app/id1126552896?action=write-review"));
            }
            else // Android URI for opening app store review level page.
            {
                // On Android the market scheme is tried first, and the web store page from
                // Constants is the fallback.
                if (await Launcher.CanOpenAsync(new Uri("market://details?id=com.obvemex.galvetor")))
                { 
                    await Launcher.OpenAsync(new Uri("market://details?id=com.obvemex.galvetor"));
                }
                else
                {
                    await Utility.ViewURL(Constants.VS_GOOGLE_PLAY, false);
                }
            }
        }

        async void ViewGalveTorTheoryTest(object sender, EventArgs e)
        {
            Services.AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_INFO_PAGE_ACTION, new Dictionary<string, string> { { "What", "View Theory Test" } });

            // Same pattern per platform: try the store URI, then open Constants.VS_THEORY_TEST in
            // the browser.
            if (Device.RuntimePlatform.Equals("iOS"))
            {
                if (await Launcher.CanOpenAsync(new Uri("itms-apps://itunes.apple.com/app/id1519995500")))
                {
                    await Launcher.OpenAsync(new Uri("itms-apps://itunes.apple.com/gb/app/id1519995500"));
                }
                else
                {
                    await Utility.ViewURL(Constants.VS_THEORY_TEST, false);
                }
            }
            else
            {
                if (await Launcher.CanOpenAsync(new Uri("https://play.google.com/store/apps/details?id=com.galvetor.theorytest")))
                {
                    await Launcher.OpenAsync(new Uri("https://play.google.com/store/apps/details?id=com.galvetor.theorytest"));
                }
                else
                {
                    await Utility.ViewURL(Constants.VS_THEORY_TEST, false);
                }
            }
        }

        async void VersionButtonClicked(object sender, EventArgs e)
        {
            Services.AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_INFO_PAGE_ACTION, new Dictionary<string, string> { { "What", "View Version History" } });

            // Utility.DisplayPage receives the page type and name plus a callback that pushes a
            // new VersionPage; that helper decides whether the callback runs.
            await Utility.DisplayPage(this, typeof(VersionPage), "VersionPage", async () =>
            {
                await Navigation.PushAsync(new VersionPage());
            });
        }

        void ShareApp(object sender, EventArgs e)
        {
            var Req = new Xamarin.Essentials.ShareTextRequest
            {
                Uri = Constants.VS_SHARE_APP,
                Text = "Take a look at the GalveTor app",
                Subject = null
            };

            Req.Title = "GalveTor";

            // The share request is started without being awaited, so the analytics event below is
            // logged right away rather than after sharing finishes.
            Xamarin.Essentials.Share.RequestAsync(Req);

            Services.AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_INFO_PAGE_ACTION, new Dictionary<string, string> { { "What", "Share" } });
        }

        void AppLaunchSettingsClicked(object sender, EventArgs e)
        {
            // Passes this page to the notification service, which opens the auto-start settings.
            NinjectKernel.Instance.kernel.Get<ISimpleLocalNotificationService>().OpenAutoStartSettings(this);
        }

        async void BatterySavingsSettingsClicked(object sender, EventArgs e)
        {
            // The alert is awaited first, so the instruction is dismissed before the battery
            // optimisation request is made.
            await DisplayAlertPopup("GalveTor", "Please ensure battery savings and optimisations are DISABLED for GalveTor", "OK", null, null);
            NinjectKernel.Instance.kernel.Get<ISimpleLocalNotificationService>().RequestIgnoreBatteryOptimisations();
        }

        void InstallIdTapped(object sender, EventArgs e)
        {
            // Copies whatever InstallId returns, which is an empty string if the storage read
            // failed, and then publishes a toast on the hub.
            Clipboard.SetTextAsync(InstallId);
            hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displayToast, "copied to clipboard", -1f));
        }

        async void ViewPremFeaturesClicked(System.Object sender, System.EventArgs e)
        {
            // The source constant identifies this page as the entry point to the premium details.
            await DisplayPremiumDetails(Constants.INFO_TO_PREM_DETAILS_PAGE_ACTION_SOURCE);
        }
    }
}
