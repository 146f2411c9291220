/*
 * Page binds its XAML to itself to expose platform checks, and calls the shared premium-details
 * routine when ViewPremFeaturesClicked fires.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveTor
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class VersionPage : BaseContentPage
	{
        bool _IsPlatformAndroid;
        public bool IsPlatformAndroid
        {
            // Getter reads the runtime platform on each call, so a value passed to the setter is
            // not what it returns.
            get { return Device.RuntimePlatform.Equals("Android"); }
            set => SetField(ref _IsPlatformAndroid, value);
        }

        bool _IsPlatformiOS;
        public bool IsPlatformiOS
        {
            get { return Device.RuntimePlatform.Equals("iOS"); }
            set => SetField(ref _IsPlatformiOS, value);
        }
		public VersionPage ()
		{
            if (Device.RuntimePlatform.Equals("Android"))
            {
                Title = "Home"; //trick to stop back arrow from appearing on Android
            }

            InitializeComponent ();
            // Binding to the page itself lets the XAML bind directly to IsPlatformAndroid and
            // IsPlatformiOS.
            BindingContext = this;
		}

        async void ViewPremFeaturesClicked(System.Object sender, System.EventArgs e)
        {
            // Passes the release-history analytics event constant to the base page's
            // DisplayPremiumDetails.
            await DisplayPremiumDetails(Constants.ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_RELEASE_HISTORY);
        }
    }
}
