/*
 * Shows a promotional message in a popup that binds to itself and offers either a link button or a
 * close button. Opening the link logs an analytics event carrying the URL, waits for the URL to
 * open, then closes the popup. Sharing sends the message and URL through the platform share sheet.
 * If sharing throws, it instead shows a toast through the hub and copies the URL to the clipboard.
 */
using FFImageLoading;
using PubSub;
using System.Collections.Generic;
using GalveTor.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveTor.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PromoPopup : BasePopup
    {
        #region - Constructor -

        private readonly Hub hub = Hub.Default;
        public PromoPopup(bool _displayURLButton, string _message, string _url = "")
        {
            // The values are set before InitializeComponent and BindingContext, so the first
            // binding pass already reads the final message and button state.
            promoURL = _url;
            PromoMessage = _message;
            DisplayURLButton = _displayURLButton;
            InitializeComponent();

            BindingContext = this;
        }

        #endregion

        #region - Public Properties -
        private readonly string promoURL = "";

        private string _PromoMessage;
        public string PromoMessage
        {
            get
            {
                return _PromoMessage;
            }
            set
            {
                SetField(ref _PromoMessage, value);
            }
        }

        private bool _DisplayURLButton;
        public bool DisplayURLButton
        {
            get
            {
                return _DisplayURLButton;
            }
            set
            {
                SetField(ref _DisplayURLButton, value);
            }
        }

        private bool _DisplayCloseButton;
        public bool DisplayCloseButton
        {
            get
            {
                // This is computed from DisplayURLButton, so the close button shows exactly when
                // the link button is hidden.
                return !DisplayURLButton;
            }
            set
            {
                SetField(ref _DisplayCloseButton, value);
            }
        }

        #endregion

        #region - Button Handlers -

        async void HandleViewURL(object sender, System.EventArgs e)
        {
			AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_POPUP_MENU_PRODUCTS_AND_SERVICES_USEFUL_LINKS, new Dictionary<string, string>()
			{
				{"Url", promoURL }
			});

			await Utility.ViewURL(promoURL, true);
			// This runs only after ViewURL has completed, so the popup stays up until the link has
			// been handed off.
			OnClose(null, null);
        }

		async void HandleShareTapped(object sender, System.EventArgs e)
		{
			try
			{
				var shareContent = new ShareTextRequest
				{
					Uri = promoURL,
					Text = $"Shared from GalveTor\n\n{PromoMessage}",
					Subject = null
				};

				shareContent.Title = "GalveTor";
				await Share.RequestAsync(shareContent);
			}
			catch (System.Exception)
			{
			    // The fallback runs only while a page is current; the toast and the clipboard copy
			    // are posted to the main thread.
			    if (GalveTorApp.GetCurrentPage() != null)
				{
					Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
				   {
					   hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displayToast, "URL copied to clipboard", -1));
					   Clipboard.SetTextAsync(promoURL);
				   });
				}
			}
		}

		#endregion
	}
}
