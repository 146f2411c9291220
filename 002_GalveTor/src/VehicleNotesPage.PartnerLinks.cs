/*
 * Formats the vehicle's insurance and breakdown amounts for either editing or display, and handles
 * taps on partner and premium links on the vehicle notes page. Most tap handlers share one shape:
 * some copy the registration to the clipboard, publish a ProgressEvent on the hub (a toast or a
 * spinner), record an analytics event, and then either open an external URL or push a page through
 * Utility.DisplayPage. Handlers that show a spinner publish displaySpinner before navigating and
 * dismissSpinner only after DisplayPage has been awaited. The lease mileage tracker opens only
 * when HasPremiumIap is true.
 */
using Newtonsoft.Json;
using Ninject;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using GalveTor.CustomRenderers;
using GalveTor.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GalveTor
{
    public partial class VehicleNotesPage : BaseContentPage
    {
        /// <summary>
        /// When editing is true, each amount becomes a plain two-decimal number with no currency
        /// symbol, so 12.5 gives "12.50". Otherwise it uses en-GB currency format, so 12.5 gives
        /// "£12.50". An amount with no value clears its field in both modes. Only InsuranceCost,
        /// InsuranceExcess and BreakdownCost are set.
        /// </summary>
        private void FormatFinancialStrings(bool editing)
        {
            if (editing)
            {
                // insurance
                if (Vdm.PVD.InsuranceData.Cost.HasValue == true)
                {
                    // With no culture given, this format follows the current culture, so the
                    // decimal separator depends on the device setting.
                    InsuranceCost.Text = String.Format("{0:0.00}", Vdm.PVD.InsuranceData.Cost.Value);
                }
                else
                {
                    InsuranceCost.Text = "";
                }

                if (Vdm.PVD.InsuranceData.Excess.HasValue == true)
                {
                    InsuranceExcess.Text = String.Format("{0:0.00}", Vdm.PVD.InsuranceData.Excess.Value);
                }
                else
                {
                    InsuranceExcess.Text = "";
                }

                // breakdown
                if (Vdm.PVD.BreakdownData.Cost.HasValue == true)
                {
                    BreakdownCost.Text = String.Format("{0:0.00}", Vdm.PVD.BreakdownData.Cost.Value);
                }
                else
                {
                    BreakdownCost.Text = "";
                }
            }
            else
            {
                // insurance
                if (Vdm.PVD.InsuranceData.Cost.HasValue == true)
                {
                    // A fixed en-GB culture keeps the pound symbol and separators the same
                    // whatever the device locale is.
                    InsuranceCost.Text = string.Format(new CultureInfo("en-GB"), "{0:C2}", Vdm.PVD.InsuranceData.Cost.Value);
                }
                else
                {
                    InsuranceCost.Text = "";
                }

                if (Vdm.PVD.InsuranceData.Excess.HasValue == true)
                {
                    InsuranceExcess.Text = string.Format(new CultureInfo("en-GB"), "{0:C2}", Vdm.PVD.InsuranceData.Excess.Value);
                }
                else
                {
                    InsuranceExcess.Text = "";
                }

                // breakdown
                if (Vdm.PVD.BreakdownData.Cost.HasValue == true)
                {
                    BreakdownCost.Text = string.Format(new CultureInfo("en-GB"), "{0:C2}", Vdm.PVD.BreakdownData.Cost.Value);
                }
                else
                {
                    BreakdownCost.Text = "";
                }
            }
        }
        private async void OnTappedLeaeMileageTracker(object sender, EventArgs e)
        {
            // Without the premium purchase, the premium details are shown and the method returns
            // without navigating.
            if (HasPremiumIap == false)
            {
                await DisplayPremiumDetails(Constants.ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_NOTES_PCP);
                return;
            }

            // The analytics call and the page push run inside the callback passed to DisplayPage,
            // together with the page type and its name.
            await Utility.DisplayPage(this, typeof(LeaseMileageTrackerPage), "LeaseMileageTrackerPage", async () =>
            {
                AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_NOTES_OPEN_LEASE_MILEAGE_TRACKER_PAGE, new Dictionary<string, string>() { { "What", "Lease Mileage Tracker Tapped" } });
                await Navigation.PushAsync(new LeaseMileageTrackerPage(Vdm));
            });
        }
        private async void OnBookMOTServiceTapped(object sender, EventArgs e)
        {
            // The clipboard write is not awaited, so the toast and the URL opening go ahead
            // without waiting for it to finish.
            Clipboard.SetTextAsync(Vdm.VehicleDetails.Registration);
            // The toast tells the user that the registration is on the clipboard, ready to paste
            // once the external site opens.
            hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displayToast, Vdm.VehicleDetails.Registration + " copied to clipboard", -1));
            AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_VEHICLE_NOTES_PAGE_ACTION, new Dictionary<string, string>() { { "What", "Book MOT / Service" } });
            await Utility.ViewURL(Constants.AF_WCFMC_URL, true);
        }
        private async void OnBreakdownCoverTapped(object sender, EventArgs e)
        {
            Clipboard.SetTextAsync(Vdm.VehicleDetails.Registration);
            // The spinner stays up through the 250 ms delay and the navigation, and is dismissed
            // once DisplayPage returns.
            hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displaySpinner, "Loading...", -1));
            await Task.Delay(250);
            await Utility.DisplayPage(this, typeof(ProductsAndServicesPage), "ProductsAndServicesPage", async () =>
            {
                AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_VEHICLE_NOTES_PAGE_ACTION, new Dictionary<string, string>() { { "What", "Get Breakdown Cover" } });
                // These flags differ from the tyres handler only in which argument is true: the
                // third one here and the sixth one there.
                await Navigation.PushAsync(new ProductsAndServicesPage(Vdm, false, true, false, false, false, false));
            });
            hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner, "", -1));
        }
        private async void OnCarInsuranceTapped(object sender, EventArgs e)
        {
            // The kernel is captured here so that the callback can resolve ILocalStorageService
            // when it builds the quote page.
            var kernel = NinjectKernel.Instance.kernel;

            hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displaySpinner, "Loading...", -1));
            await Task.Delay(250);
            await Utility.DisplayPage(this, typeof(InsuranceQuotePage), "InsuranceQuotePage", async () =>
            {
                AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_VEHICLE_NOTES_PAGE_ACTION, new Dictionary<string, string>() { { "What", "Get Car Insurance" } });
                // The quote page receives the resolved storage service along with the vehicle
                // data.
                await Navigation.PushAsync(new InsuranceQuotePage(Vdm, kernel.Get<ILocalStorageService>()));
            });
            hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner, "", -1));
        }
        private async void OnGetOilsTapped(object sender, EventArgs e)
        {
            // This follows the same steps as the MOT handler, but it logs a different analytics
            // label and opens a different URL.
            Clipboard.SetTextAsync(Vdm.VehicleDetails.Registration);
            hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displayToast, Vdm.VehicleDetails.Registration + " copied to clipboard", -1));
            AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_VEHICLE_NOTES_PAGE_ACTION, new Dictionary<string, string>() { { "What", "Get Oils" } });
            await Utility.ViewURL(Constants.AF_OPIE_URL, true);
        }
        private async void OnGetTyresTapped(object sender, EventArgs e)
        {
            Clipboard.SetTextAsync(Vdm.VehicleDetails.Registration);
            // The registration is copied to the clipboard, but unlike the URL handlers, no toast
            // is shown here; the spinner is displayed instead.
            hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displaySpinner, "Loading...", -1));
            await Task.Delay(250);
            await Utility.DisplayPage(this, typeof(ProductsAndServicesPage), "ProductsAndServicesPage", async () =>
            {
                AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_VEHICLE_NOTES_PAGE_ACTION, new Dictionary<string, string>() { { "What", "Get Tyres" } });
                await Navigation.PushAsync(new ProductsAndServicesPage(Vdm, false, false, false, false, true, false));
            });
            hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner, "", -1));
        }
        private async void ViewPremFeaturesClicked(object sender, EventArgs e)
        {
            // This passes a different analytics event constant from the one used by the lease
            // tracker gate, so the two routes to the premium details are logged separately.
            await DisplayPremiumDetails(Constants.ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_NOTES_VIEW_PREMIUM);
        }
    }
}
