/*
 * Takes a restore code and passes it to the restore service with the page that opened the popup,
 * after upper-casing it and removing spaces. It can also build a support email carrying the app
 * log, or open the platform store's purchase receipts page. The stored page is used by Submit and
 * SendEmail and cleared on close, so those must run before the popup closes.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GalveTor.CustomRenderers;

namespace GalveTor.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RestorePopup : BasePopup
    {
        /// <summary>
        /// The page that opened the popup. SendEmail treats it as a VehicleDetailsPage or, failing
        /// that, a VehicleCheckPage.
        /// </summary>
        object page;
        public RestorePopup(object _page)
        {
            this.page = _page;
            InitializeComponent();
            BindingContext = this;
        }

        void Submit(System.Object sender, System.EventArgs e)
        {
            if (RestoreCodeText?.Text != null)
            {
                // Normalizes the code with the current culture, so "ab12 cd 3" becomes "AB12CD3".
                // Null text is skipped without any message.
                Services.RestorePurchaseService.SubmitRestoreCode(RestoreCodeText.Text.ToUpper().Replace(" ", ""), this.page);
            }
        }
        void SendEmail(System.Object sender, System.EventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () => {
                string body = "";
                if (Device.RuntimePlatform.Equals(Device.iOS))
                {
                    body = "Please include a screenshot of your Apple iTunes receipt below:\n\n";
                }
                else
                {
                    body = "Please include a screenshot of your Google Play receipt below:\n\n";
                }

                body += "\n\n" + "Logs..\n\n";
                String strLog = await Services.Logger.getLogAsString();
                body += strLog;

                // Any page that is not exactly a VehicleDetailsPage is cast to VehicleCheckPage,
                // so the opening page must be one of these two types.
                if (page.GetType().Equals(typeof(VehicleDetailsPage)))
                {
                    ((VehicleDetailsPage)page).SendEmail("Restore IAP Support", "Vehicle Reg: " + ((VehicleDetailsPage)page).Vdm.VehicleDetails.Registration + "\n\n" + body);
                }
                else
                {
                    ((VehicleCheckPage)page).SendEmail("Restore IAP Support", "Vehicle Reg: " + ((VehicleCheckPage)page).Vdm.VehicleDetails.Registration + "\n\n" + body);
                }
            });
        }
        async void ViewReceipts(System.Object sender, System.EventArgs e)
        {
            // Checks for Android by its literal name. Every other platform gets the second
            // receipts page.
            if (Device.RuntimePlatform.Equals("Android"))
            {
                await Utility.ViewURL("https://pay.google.com/", false);
            }
            else
            {
                await Utility.ViewURL("https://finance-app.itunes.apple.com/purchases", false);
            }
        }
        void RestoreCodeEntryComplete(System.Object sender, System.EventArgs e)
        {
            // Empty text shows an alert instead of submitting; Submit on its own skips only null
            // text.
            if (!string.IsNullOrEmpty(RestoreCodeText.Text))
            {
                this.Submit(sender, e);
            }
            else {
                Device.BeginInvokeOnMainThread(async () => {
                    await DisplayAlert("GalveTor", "Restore code is too short.", "OK");
                });
            }
        }

        public override void OnClose(object sender, EventArgs e)
        {
            base.OnClose(sender, e);
            // Cleared after the base close, so the popup no longer references the opening page.
            this.page = null;
        }
    }
}
