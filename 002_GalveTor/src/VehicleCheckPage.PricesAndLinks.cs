/*
 * Handles the vehicle check page's link, phone and scroll buttons, and keeps its purchase prices
 * and check state in step with the model. The button handlers log an analytics event and then open
 * a terms or salvage-details URL, dial a finance number, or scroll to a purchase frame.
 * HandleViewVehicleDetailsEvent swaps in a new model, raises change notices and rebuilds the
 * salvage display. OnAppearing and UpdatePremiumAndLoggedIn both end in RefreshProductInformation,
 * which picks headline prices from the purchase manager's product list according to HasPremiumIAP.
 * That flag must therefore be set before a refresh for the right prices to show.
 */
using Ninject;
using Particle;
using Syncfusion.SfListView.XForms;
using GalveTor.CustomRenderers;
using GalveTor.Services;
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveTor
{
    public partial class VehicleCheckPage : BaseContentPage
    {
        async void ViewTermsAndConditions(object sender, EventArgs e)
        {

            // Every vehicle check action is logged under the same event name; the "What" entry is
            // what tells them apart.
            AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_VEHICLE_CHECK_ACTION, new Dictionary<string, string>() { ["What"] = "View Terms of Service" });

            await Utility.ViewURL(Constants.VS_TOS, false);

        }

        async void ViewSalvageCheckDetails(object sender, EventArgs e)
        {

            AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_VEHICLE_CHECK_ACTION, new Dictionary<string, string>() { ["What"] = "View Salvage Check Details" });

            await Utility.ViewURL(Constants.VS_SALVAGE_CHECK_DETAILS, false);

        }

        async void ContactFinance(object sender, EventArgs e)
        {

            AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_VEHICLE_CHECK_ACTION, new Dictionary<string, string>() { ["What"] = "Contact Finance" });

            // The number travels in the sender's CommandParameter, so sender must be a Button
            // whose parameter is a string. The tel: URI is checked first so that a device with no
            // dialler falls through to the clipboard branch.
            if (await Launcher.CanOpenAsync(new Uri("tel:" + (string)((Button)sender).CommandParameter)))
            {
                await Launcher.OpenAsync(new Uri("tel:" + (string)((Button)sender).CommandParameter));
            }
            else
            {
                // When no dialler is available, the number is copied and a toast published on the
                // hub tells the user where it went.
                Clipboard.SetTextAsync((string)((Button)sender).CommandParameter);
                hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displayToast, "telephone number copied to clipboard", -1f));
            }

        }

        void ViewMileageDataPage(object sender, EventArgs e)
        {
            // The page is popped first, and then the hub is asked for the tabbed view on its
            // mileage data tab. The pop is started, not awaited, so the publish follows straight
            // after it begins.
            Navigation.PopAsync();
            hub.Publish(new ShowPageEvent(ShowPageEvent.PageTypeEnum.TabbedViewPage, ShowPageEvent.TabbedPageTypeEnum.MileageDataPage));
        }



        void ViewSalvageCheck(object sender, EventArgs e)
        {
            // The scroll is queued on the main thread. The animated MakeVisible call scrolls only
            // as far as needed to bring the salvage purchase frame into view.
            Device.BeginInvokeOnMainThread(() =>
            {
                ScrollView.ScrollToAsync(this.SalvageCheckPurchaseFrame, ScrollToPosition.MakeVisible, true);
            });
        }
        void ViewAdvancedCheck(object sender, EventArgs e)
        {
            // Same as ViewSalvageCheck, but it targets the advanced check purchase frame.
            Device.BeginInvokeOnMainThread(() =>
            {
                ScrollView.ScrollToAsync(this.AdvancedCheckPurchaseFrame, ScrollToPosition.MakeVisible, true);
            });
        }


        void HandleViewVehicleDetailsEvent(ViewVehicleDetailsEvent viewVehicleDetailsEvent)
        {
            // Nothing happens until a model is already on the page; from then on, each event
            // replaces that model outright.
            if (Vdm == null) return;
            Vdm = viewVehicleDetailsEvent.VelmeVikModel;
            // These are raised by name so that bindings re-read the check flags from the new
            // model.
            this.OnPropertyChanged("IsVehicleChecked");
            this.OnPropertyChanged("IsVehicleSalvageChecked");


            // The salvage cards are rebuilt only when the new model reports a salvage check;
            // otherwise the cards already in the layout stay as they were.
            if (Vdm.IsVehicleSalvageChecked)
            {
                InitSalvageCheckDisplay();
            }
            if (Vdm.IsVehicleChecked)
            {
                UpdateSalvageCheckAvailability();
            }

            this.OnPropertyChanged("IsInGarage");
            this.OnPropertyChanged("IsInArchive");
            
            this.OnPropertyChanged("TapTextIsVisible");

            // The VIN text box is emptied after every model swap.
            VINText.Text = "";
        }

        /// <summary>
        /// Resetting SelectedItem removes the selection highlight, so the same row can raise a
        /// selection again when tapped.
        /// </summary>
        void ClearCell(object sender, EventArgs e)
        {

            ((ListView)sender).SelectedItem = null;

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Prices and salvage availability are refreshed on every appearance, not only the
            // first. The refresh task is started without being awaited.
            RefreshProductInformation();
            UpdateSalvageCheckAvailability();
        }

        private async void UpdatePremiumAndLoggedIn()
        {
            var pm = await NinjectKernel.Instance.kernel.Get<Services.IObjectFactory>().GetPurchaseManager();
            // HasPremiumIAP must be set before the refresh below, because
            // RefreshProductInformation reads it to choose between discounted and full headline
            // prices.
            HasPremiumIAP = pm.HasAnyPremium();
            HasPremiumIAPAndLoggedIn = this.authService.IsLoggedIn() && HasPremiumIAP;
            RefreshProductInformation();
        }

        private async Task RefreshProductInformation()
        {

            // The purchase manager is resolved through the Ninject kernel on each refresh rather
            // than kept in a field.
            var pm = await NinjectKernel.Instance.kernel.Get<Services.IObjectFactory>().GetPurchaseManager();
            var products = await pm.GetProductInformation(null);            

            // Both branches fill every full and discounted price string; they differ only in which
            // SKU feeds the headline PriceString and the check Level. Example: for a premium user
            // with no "basicvehiclecheck.discounted" product, BasicCheckDiscountedPriceString
            // becomes empty, BasicCheckPriceString becomes "Basic Check  " with nothing after it,
            // and BasicCheckLevel keeps its previous value.
            if (HasPremiumIAP)
            {
                //At this point, the user is premium, so he sees discounted prices
                var basic = products.Where(p => p.ProductId == "basicvehiclecheck.discounted").FirstOrDefault();
                this.BasicCheckDiscountedPriceString = basic?.LocalisedPrice ?? "";

                this.BasicCheckPriceString = "Basic Check  " + basic?.LocalisedPrice;
                if (basic != null) this.BasicCheckLevel = VehicleCheckTypeEnumMethods.ConvertAppStoreSkuToVehicleCheckTypeEnum(basic.ProductId);

                var basicFull = products.Where(p => p.ProductId == "com.getgalvetor.galvetor.basicvehiclecheck").FirstOrDefault();
                this.BasicCheckFullPriceString = basicFull?.LocalisedPrice ?? "";

                var adv = products.Where(p => p.ProductId == "advancedvehiclecheck.discounted").FirstOrDefault();
                this.AdvancedCheckDiscountedPriceString = adv?.LocalisedPrice ?? "";
                this.AdvancedCheckPriceString = "Advanced Check  " + adv?.LocalisedPrice;
                if (adv != null) this.AdvancedCheckLevel = VehicleCheckTypeEnumMethods.ConvertAppStoreSkuToVehicleCheckTypeEnum(adv.ProductId);

                var advFull = products.Where(p => p.ProductId == "com.getgalvetor.galvetor.advancedvehiclecheck").FirstOrDefault();
                this.AdvancedCheckFullPriceString = advFull?.LocalisedPrice ?? "";



                var salvage = products.Where(p => p.ProductId == "salvagevehiclecheck.discounted").FirstOrDefault();
                this.SalvageCheckDiscountedPriceString = salvage?.LocalisedPrice ?? "";
                this.SalvageCheckPriceString = "Salvage Check  " + salvage?.LocalisedPrice;
                if (salvage != null) this.SalvageCheckLevel = VehicleCheckTypeEnumMethods.ConvertAppStoreSkuToVehicleCheckTypeEnum(salvage.ProductId);

                var salFull = products.Where(p => p.ProductId == "com.getgalvetor.galvetor.salvagevehiclecheck").FirstOrDefault();
                this.SalvageCheckFullPriceString = salFull?.LocalisedPrice ?? "";

            }
            else
            {
                //At this point, the user is not premium, so he sees full prices
                var basicFull = products.Where(p => p.ProductId == "com.getgalvetor.galvetor.basicvehiclecheck").FirstOrDefault();
                this.BasicCheckFullPriceString = basicFull?.LocalisedPrice ?? "";

                this.BasicCheckPriceString = "Basic Check  " + basicFull?.LocalisedPrice;
                if (basicFull != null) this.BasicCheckLevel = VehicleCheckTypeEnumMethods.ConvertAppStoreSkuToVehicleCheckTypeEnum(basicFull.ProductId);

                var basic = products.Where(p => p.ProductId == "basicvehiclecheck.discounted").FirstOrDefault();
                this.BasicCheckDiscountedPriceString = basic?.LocalisedPrice ?? "";

                var advFull = products.Where(p => p.ProductId == "com.getgalvetor.galvetor.advancedvehiclecheck").FirstOrDefault();
                this.AdvancedCheckFullPriceString = advFull?.LocalisedPrice ?? "";
                this.AdvancedCheckPriceString = "Advanced Check  " + advFull?.LocalisedPrice;
                if (advFull != null) this.AdvancedCheckLevel = VehicleCheckTypeEnumMethods.ConvertAppStoreSkuToVehicleCheckTypeEnum(advFull.ProductId);

                var adv = products.Where(p => p.ProductId == "advancedvehiclecheck.discounted").FirstOrDefault();
                this.AdvancedCheckDiscountedPriceString = adv?.LocalisedPrice ?? "";



                var salFull = products.Where(p => p.ProductId == "com.getgalvetor.galvetor.salvagevehiclecheck").FirstOrDefault();
                this.SalvageCheckFullPriceString = salFull?.LocalisedPrice ?? "";
                this.SalvageCheckPriceString = "Salvage Check  " + salFull?.LocalisedPrice;
                if (salFull != null) this.SalvageCheckLevel = VehicleCheckTypeEnumMethods.ConvertAppStoreSkuToVehicleCheckTypeEnum(salFull.ProductId);

                var salvage = products.Where(p => p.ProductId == "salvagevehiclecheck.discounted").FirstOrDefault();
                this.SalvageCheckDiscountedPriceString = salvage?.LocalisedPrice ?? "";
            }

            // The detailed spec price is read the same way for premium and non-premium users.
            var detailedSpec = products.Where(p => p.ProductId == "com.getgalvetor.galvetor.detailedvehiclespec").FirstOrDefault();
            this.DetailedVehicleSpecFullPriceString = detailedSpec?.LocalisedPrice ?? "";

        }

        private void AnimateAdvancedCheckButton()
        {
            // Two linear halves make up one pulse: the scale rises from 0.95 to 1 over the first
            // half of the cycle and falls back to 0.95 over the second half.
            var buttonAnimationUp = new Animation(
                v => this.AdvancedPurchaseButton.Scale = v,
                0.95, 1, Easing.Linear);

            var buttonAnimationDown = new Animation(
                v => this.AdvancedPurchaseButton.Scale = v,
                1, 0.95, Easing.Linear);


            this.AdvancedCheckButtonAnimation.Add(0, 0.5, buttonAnimationUp);
            this.AdvancedCheckButtonAnimation.Add(0.5, 1, buttonAnimationDown);

            // With a 16 ms rate and a 1250 ms length, each pulse peaks at 625 ms and takes about
            // 78 ticks. Because repeat returns true, it restarts endlessly and stops only when the
            // animation named AdvancedCheckButtonAnimation is aborted.
            this.AdvancedCheckButtonAnimation.Commit(this, nameof(AdvancedCheckButtonAnimation), 16, 1250, finished: (v, c) => { }, repeat: () => true);
        }
    }
}
