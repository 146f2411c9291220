/*
 * Opens and closes the vehicle details page's navigation drawer, shows the promo popup, and
 * handles a few taps that leave the page or show premium details. ToggleNavigationDrawer scans the
 * popup stack through IsDisplayingNavigationDrawer. If the drawer is open it is hidden. Otherwise
 * the startup response is fetched, a running promo campaign is recorded as viewed, and
 * ShowNavigationDrawer pushes a new drawer built from that response. Each popup is handed to
 * Utility.DisplayPopup with a callback that does the actual push.
 */
using Ninject;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GalveTor.Popups;
using GalveTor.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter.Analytics;
using Particle.Forms;
using Rg.Plugins.Popup.Services;

namespace GalveTor
{
	public partial class VehicleDetailsPage : BaseContentPage
    {
        public async void ShowNavigationDrawer(object sender, EventArgs e)
        {
            // The drawer is built from the startup response, which is fetched here through the
            // kernel's SimpleService and not through the page's simpleService field.
            StartupResponse startupResponse = await NinjectKernel.Instance.kernel.Get<SimpleService>().GetStartupResponse(false, false);
            VehicleDetailsNavDrawerPopup popup = new VehicleDetailsNavDrawerPopup(this, startupResponse);
            await Utility.DisplayPopup(popup, typeof(VehicleDetailsNavDrawerPopup), "VehicleDetailsNavDrawerPopup", async () =>
            {
                await PopupNavigation.Instance.PushAsync(popup, false);
            });
            return;           
        }

        public async void ToggleNavigationDrawer(object sender, EventArgs e)
        {
            // Works as a toggle: an open drawer is only closed, and the promo bookkeeping below is
            // skipped.
            if (IsDisplayingNavigationDrawer())
            {
                await HideNavigationDrawer(null, null);
            }
            else
            {
                StartupResponse startupResponse = await simpleService.GetStartupResponse(false, false);
                // This is the same promo test OnAppearing uses. When it passes, opening the drawer
                // stores true under "viewed-" plus the campaign name, so OnAppearing stops showing
                // the spinning promo icon for that campaign.
                if (startupResponse != null && startupResponse.Success && !await PreventStart() && string.IsNullOrEmpty(startupResponse.StartupMessage) && string.IsNullOrEmpty(startupResponse.ServiceMessage) && startupResponse.PromoEnabled)
                {
                    NinjectKernel.Instance.kernel.Get<ILocalStorageService>().storeBoolean("viewed-" + startupResponse.PromoCampaign, true);
                    DisplayPromoIcon = false;
                    DisableAnimatePromoIcon();
                }
                ShowNavigationDrawer(null, null);
            }
        }

        private bool IsDisplayingNavigationDrawer()
        {
            bool retVal = false;

            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {

                // Any popup on the stack whose exact type is VehicleDetailsNavDrawerPopup counts,
                // because the Equals type test does not match subclasses.
                foreach (var popup in PopupNavigation.Instance.PopupStack)
                {
                    if (popup.GetType().Equals(typeof(VehicleDetailsNavDrawerPopup)))
                    {
                        retVal = true;
                    }
                }
            }

            return retVal;
        }

        public async void DisplayPromoPopup(bool displayURLButton, string _message, string _url = "")
        {
            await Task.Delay(250);
            // The URL is forwarded only when the button is shown; otherwise the popup gets an
            // empty string whatever _url holds.
            PromoPopup popup = new PromoPopup(displayURLButton, _message, displayURLButton ? _url : "");
            await Utility.DisplayPopup(popup, typeof(PromoPopup), "PromoPopup", async () =>
            {
                await PopupNavigation.Instance.PushAsync(popup, false);
            });
            return;           
        }        private async void OnTappedTempInsurance(object sender, EventArgs e)
        {
            AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_VEHICLE_DETAILS_PAGE_ACTION, new Dictionary<string, string> { { "What", "Tap on Get Temp Cover" } });
            // The toast says the registration was copied to the clipboard before the temp cover
            // URL, which ends with that same registration, is opened.
            hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displayToast, Vdm.VehicleDetails.Registration + " copied to clipboard", -1));
            await Utility.ViewURL(Constants.TEMPCOVER + Vdm.VehicleDetails.Registration, true);
        }

        private async void OnTappedAddPremiumDiscount(object sender, EventArgs e)
        {
            await DisplayPremiumDetails(Constants.ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_DVS_DISCOUNT);
        }

        private async void ViewPremFeaturesClicked(object sender, System.EventArgs e)
        {
            await DisplayPremiumDetails(Constants.ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_PNC);
        }
	}
}
