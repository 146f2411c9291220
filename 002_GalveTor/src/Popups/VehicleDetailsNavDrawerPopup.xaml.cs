/*
 * Drives a slide-out menu popup shown over a vehicle details page. Each product tap handler shows
 * a spinner, logs an analytics event, pushes a products, services or insurance page for the page's
 * vehicle model, hides the spinner and closes the menu. The owning page and the promo data come in
 * through the constructor, and the promo row and its pulsing star appear only when the promo
 * response succeeded and is enabled. Closing hands control back to the owning page and drops the
 * reference to it, so every handler closes as its last step.
 */
using Ninject;
using Syncfusion.SfChart.XForms;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GalveTor.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveTor.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VehicleDetailsNavDrawerPopup : BasePopup
    {
        /// <summary>
        /// Owning page, which supplies the vehicle model that every handler reads; OnClose clears
        /// it.
        /// </summary>
        VehicleDetailsPage vehicleDetailsPage;
        StartupResponse _PromoDetails = new StartupResponse();
        /// <summary>
        /// Promo response from startup, stored through SetField so bindings on the popup can see a
        /// new value.
        /// </summary>
        public StartupResponse PromoDetails
        {
            get
            {
                return _PromoDetails;
            }
            set
            {
                SetField(ref _PromoDetails, value);
            }
        }
        public readonly PubSub.Hub hub = PubSub.Hub.Default;

        /// <summary>
        /// Resolved once from the Ninject kernel and handed only to the insurance quote page.
        /// </summary>
        ILocalStorageService StorageService;
        public VehicleDetailsNavDrawerPopup(VehicleDetailsPage _VehicleDetailsPage, StartupResponse _PromoDetails)
        {
            vehicleDetailsPage = _VehicleDetailsPage;
            PromoDetails = _PromoDetails;
            StorageService = NinjectKernel.Instance.kernel.Get<ILocalStorageService>();
            InitializeComponent();
            // All three checks must pass for the promo row to get its height and the animation to
            // start; a null, failed or disabled response leaves the first menu row unchanged and
            // starts no animation.
            if (PromoDetails != null && PromoDetails.Success && PromoDetails.PromoEnabled)
            {
                MenuItems.RowDefinitions[0].Height = 50;
                AnimatePromoIcon();
            }
            // Set after InitializeComponent so the XAML bindings resolve against this popup's own
            // properties, such as PromoDetails.
            BindingContext = this;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            MenuGrid.IsVisible = true;
            // Copies the registration to the clipboard each time the menu appears; the toast in
            // OnTappedURL reports this copy.
            Clipboard.SetTextAsync(vehicleDetailsPage.Vdm.VehicleDetails.Registration);
        }

        public override void OnClose(object sender, EventArgs e)
        {
            // Asks the owning page to hide the drawer and then drops the reference, so any handler
            // that read vehicleDetailsPage after this would fail; each handler therefore calls
            // OnClose last.
            vehicleDetailsPage.HideNavigationDrawer(null, null);
            vehicleDetailsPage = null;
        }

        private async void OnTappedURL(object sender, EventArgs e)
        {
            // The URL is the tap gesture's parameter, cast to string.
            string _MenuAction = (string)((TappedEventArgs)e).Parameter;
            hub.Publish<ProgressEvent>(new ProgressEvent(ProgressEvent.ProgressEventEnum.displayToast, vehicleDetailsPage.Vdm.VehicleDetails.Registration + " copied to clipboard"));

            AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_POPUP_MENU_PRODUCTS_AND_SERVICES_USEFUL_LINKS,
                                                    new Dictionary<string, string> { { "Url", _MenuAction } });
            // The link is opened through Utility.ViewURL and awaited before the menu closes.
            await Utility.ViewURL(_MenuAction, true);
            OnClose(null, null);
        }

        private async void OnBuyTaxTapped(object sender, EventArgs e)
        {
            // The product handlers all follow the same order: spinner, a 250 ms delay, page
            // display with analytics inside the callback, spinner dismissed, menu closed.
            hub.Publish<ProgressEvent>(new ProgressEvent(ProgressEvent.ProgressEventEnum.displaySpinner, "Loading..."));
            await Task.Delay(250);
            await Utility.DisplayPage(this, typeof(ProductsAndServicesPage), "ProductsAndServicesPage", async () =>
            {
                AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_VEHICLE_DETAILS_PAGE_ACTION,
                                                        new Dictionary<string, string> { { "What", "Menu - Tax Car" } });
                // Only _ScrollToGovServices is true, so the services page opens at that section;
                // the other services handlers differ only in which flag is true and in the
                // analytics label.
                await Navigation.PushAsync(new ProductsAndServicesPage(vehicleDetailsPage.Vdm, _ScrollToGovServices: true, _ScrollToBreakdown: false, _ScrollToCarParts: false, _ScrollToCarFinance: false, _scrollToTempInsurance: false, _scrollToTyres:false));
            });
            hub.Publish<ProgressEvent>(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner, ""));
            OnClose(null, null);
        }

        private async void OnBreakdownCoverTapped(object sender, EventArgs e)
        {
            hub.Publish<ProgressEvent>(new ProgressEvent(ProgressEvent.ProgressEventEnum.displaySpinner, "Loading..."));
            await Task.Delay(250);
            await Utility.DisplayPage(this, typeof(ProductsAndServicesPage), "ProductsAndServicesPage", async () =>
            {
                AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_VEHICLE_DETAILS_PAGE_ACTION,
                                                        new Dictionary<string, string> { { "What", "Menu - Breakdown Cover" } });
                await Navigation.PushAsync(new ProductsAndServicesPage(vehicleDetailsPage.Vdm, _ScrollToGovServices: false, _ScrollToBreakdown: true, _ScrollToCarParts: false, _ScrollToCarFinance: false, _scrollToTempInsurance: false, _scrollToTyres: false));
            });
            hub.Publish<ProgressEvent>(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner, ""));
            OnClose(null, null);
        }

        private async void OnCarPartsTapped(object sender, EventArgs e)
        {
            hub.Publish<ProgressEvent>(new ProgressEvent(ProgressEvent.ProgressEventEnum.displaySpinner, "Loading..."));
            await Task.Delay(250);
            await Utility.DisplayPage(this, typeof(ProductsAndServicesPage), "ProductsAndServicesPage", async () =>
            {
                AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_VEHICLE_DETAILS_PAGE_ACTION,
                                                        new Dictionary<string, string> { { "What", "Menu - Car Parts" } });
                await Navigation.PushAsync(new ProductsAndServicesPage(vehicleDetailsPage.Vdm, _ScrollToGovServices: false, _ScrollToBreakdown: false, _ScrollToCarParts: true, _ScrollToCarFinance: false, _scrollToTempInsurance: false, _scrollToTyres: false));
            });
            hub.Publish<ProgressEvent>(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner, ""));
            OnClose(null, null);
        }

        private async void OnCarInsuranceTapped(object sender, EventArgs e)
        {
            hub.Publish<ProgressEvent>(new ProgressEvent(ProgressEvent.ProgressEventEnum.displaySpinner, "Loading..."));
            await Task.Delay(250);
            // Unlike the other handlers, this one opens InsuranceQuotePage and passes it the
            // resolved storage service.
            await Utility.DisplayPage(this, typeof(InsuranceQuotePage), "InsuranceQuotePage", async () =>
            {
                AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_VEHICLE_DETAILS_PAGE_ACTION,
                                                        new Dictionary<string, string> { { "What", "Menu - Car Insurance" } });
                await Navigation.PushAsync(new InsuranceQuotePage(vehicleDetailsPage.Vdm, StorageService));
            });
            hub.Publish<ProgressEvent>(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner, ""));
            OnClose(null, null);
        }

        private async void OnTempInsuranceTapped(object sender, EventArgs e)
        {
            hub.Publish<ProgressEvent>(new ProgressEvent(ProgressEvent.ProgressEventEnum.displaySpinner, "Loading..."));
            await Task.Delay(250);
            await Utility.DisplayPage(this, typeof(ProductsAndServicesPage), "ProductsAndServicesPage", async () =>
            {
                AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_VEHICLE_DETAILS_PAGE_ACTION,
                                            new Dictionary<string, string> { { "What", "Menu - Temp Insurance" } });
                await Navigation.PushAsync(new ProductsAndServicesPage(vehicleDetailsPage.Vdm, _ScrollToGovServices:false, _ScrollToBreakdown: false, _ScrollToCarParts: false, _ScrollToCarFinance: false, _scrollToTempInsurance: true, _scrollToTyres: false));
            });
            hub.Publish<ProgressEvent>(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner, ""));
            OnClose(null, null);
        }

        private async void OnCarFinanceTapped(object sender, EventArgs e)
        {
            hub.Publish<ProgressEvent>(new ProgressEvent(ProgressEvent.ProgressEventEnum.displaySpinner, "Loading..."));
            await Task.Delay(250);
            await Utility.DisplayPage(this, typeof(ProductsAndServicesPage), "ProductsAndServicesPage", async () =>
            {
                AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_VEHICLE_DETAILS_PAGE_ACTION,
                                                        new Dictionary<string, string> { { "What", "Menu - Car Finance" } });
                await Navigation.PushAsync(new ProductsAndServicesPage(vehicleDetailsPage.Vdm, _ScrollToGovServices: false, _ScrollToBreakdown: false, _ScrollToCarParts: false, _ScrollToCarFinance: true, _scrollToTempInsurance: false, _scrollToTyres: false));
            });
            hub.Publish<ProgressEvent>(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner, ""));
            OnClose(null, null);
        }

        private void DisplayPromoPopup(object sender, EventArgs e)
        {
            // When the promo is disabled, the handler only closes the menu.
            if (PromoDetails.PromoEnabled)
            {
                // A null or empty PromoUrl gives IsUrl false and an empty URL, so the page shows
                // only the message; for example, PromoUrl "" leads to DisplayPromoPopup(false,
                // message, "").
                bool IsUrl = !String.IsNullOrEmpty(PromoDetails.PromoUrl);
                vehicleDetailsPage.DisplayPromoPopup(IsUrl, PromoDetails.PromoMessage, IsUrl ? PromoDetails.PromoUrl : "");
            }
            OnClose(null, null);
        }

        private void AnimatePromoIcon()
        {
            // Fades the star from opacity 1 to 0 over 1000 ms in 16 ms steps and resets it to 1
            // when each run ends. The animation repeats without end because the repeat callback
            // always returns true, and its name lets OnDisappearing stop it.
            new Animation(v => PromoStar.Opacity = v, 1, 0).Commit(this, "SirenAnimation", 16, 1000, Easing.Linear, (v, c) => PromoStar.Opacity = 1, () => true);
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning false leaves the back press unhandled by this popup.
            return false;

        }

        protected override bool OnBackgroundClicked()
        {
            return true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Stops the looping star animation by the name it was committed under; otherwise the
            // repeat callback would keep it running.
            this.AbortAnimation("SirenAnimation");
        }
    }
}
