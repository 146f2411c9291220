/*
 * Drives the premium upgrade screen by loading store prices for the yearly and lifetime products,
 * copying the user's current premium ownership into bindable properties, and letting the user pick
 * yearly or lifetime and then buy or restore. The constructor binds the page to itself, selects
 * the yearly option and subscribes to purchase change messages. OnAppearing then refreshes prices
 * and ownership and, for most request reasons, shows an alert naming the feature that led here.
 * Purchase change messages re-read ownership, log analytics once per page and show a success
 * popup, while isPurchasing keeps that subscription alive if the page is hidden mid-purchase.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GalveTor.Services;
using GalveTor.Popups;
using System.Linq;
using GalveTor.Models;
using Newtonsoft.Json;
using System.Globalization;
using Rg.Plugins.Popup.Services;
using Ninject;
using Rg.Plugins.Popup.Pages;
using Xamarin.Essentials;

namespace GalveTor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PremiumUpgradePage : BaseContentPage
    {
        /// <summary>
        /// Fixed at false and never changed, so anything bound to it always sees false.
        /// </summary>
        public bool PremiumNonConsumableForSale => false;

        /// <summary>
        /// Ownership flags filled by CheckHasPremiumIap; like every bindable property here they are
        /// set through SetField so the XAML bound to this page can read them.
        /// </summary>
        private bool _HasPremiumSubIap = false;
        public bool HasPremiumSubIap { get => _HasPremiumSubIap; set => SetField(ref _HasPremiumSubIap, value); }
        private bool _HasLegacyPremiumIap = false;
        public bool HasLegacyPremiumIap { get => _HasLegacyPremiumIap; set => SetField(ref _HasLegacyPremiumIap, value); }
        private bool _HasLifetimePremiumIap = false;
        public bool HasLifetimePremiumIap { get => _HasLifetimePremiumIap; set => SetField(ref _HasLifetimePremiumIap, value); }

        private string _PremiumPurchasePriceAnnual = null;
        public string PremiumPurchasePriceAnnual { get => _PremiumPurchasePriceAnnual; set => SetField(ref _PremiumPurchasePriceAnnual, value); }

        /// <summary>
        /// Struck-through "before" price shown under the real annual price, built in
        /// RefreshProductInformation as the currency prefix plus floor(2 × price) + 0.99.
        /// </summary>
        private string _PremiumPurchasePriceAnnualDouble = null;
        public string PremiumPurchasePriceAnnualDouble { get => _PremiumPurchasePriceAnnualDouble; set => SetField(ref _PremiumPurchasePriceAnnualDouble, value); }
        
        private string _PremiumPurchasePriceLifetime = null;
        public string PremiumPurchasePriceLifetime { get => _PremiumPurchasePriceLifetime; set => SetField(ref _PremiumPurchasePriceLifetime, value); }
        
        private string _TradePurchasePriceAnnual = null;
        public string TradePurchasePriceAnnual { get => _TradePurchasePriceAnnual; set => SetField(ref _TradePurchasePriceAnnual, value); }
        
        private string _TradePurchasePriceMonthly = null;
        public string TradePurchasePriceMonthly { get => _TradePurchasePriceMonthly; set => SetField(ref _TradePurchasePriceMonthly, value); }

        /// <summary>
        /// True only while a store purchase call is being awaited; OnDisappearing reads it to
        /// decide whether to drop the purchase change subscription.
        /// </summary>
        private bool isPurchasing = false;
        /// <summary>
        /// True when the yearly option is selected and false for lifetime; it starts true because
        /// the constructor calls OnYearlyTapped.
        /// </summary>
        public bool isYearly { get; private set; } = true;

        private GalveTor.Services.AuthService authService;
        private readonly PurchaseManager purchaseManager;

        private bool _DisplayMotNotificationFeature = true;
        public bool DisplayMotNotificationFeature { get => _DisplayMotNotificationFeature; set => SetField(ref _DisplayMotNotificationFeature, value); }
        
        /// <summary>
        /// The caller's reason for opening the page, matched against constants in OnAppearing and
        /// sent as the "Why" value in analytics.
        /// </summary>
        private string requestReason { get; }
        /// <summary>
        /// Guards the premium details analytics event so each page instance logs it at most once,
        /// either from OnDisappearing or from the purchase change handler.
        /// </summary>
        private bool premDetailsRequestReasonEventRaised { get; set; }

        public PremiumUpgradePage(
            PurchaseManager purchaseManager,
            string requestReason)
        {
            InitializeComponent();
            // Must come after InitializeComponent, because it restyles XAML frames and spans that
            // only exist once that has run; it makes yearly the default choice.
            OnYearlyTapped(null, null);

            var kernel = NinjectKernel.Instance.kernel;
            authService = kernel.Get<AuthService>();
            // Subscribed once here rather than in OnAppearing, so after OnDisappearing
            // unsubscribes, the page gets no more purchase messages even if it is shown again.
            hub.Subscribe<IapPremiumPurchaseChangeEvent>(this, IapPremiumPurchaseChangeEvent);

            BindingContext = this;
            this.purchaseManager = purchaseManager;
            this.premDetailsRequestReasonEventRaised = false;
            this.requestReason = requestReason;
        }

        /// <summary>
        /// Re-reads all three ownership kinds from PurchaseManager; it runs on each appearance and
        /// on every purchase change message, so the flags used by PurchasePremium and
        /// OnDisappearing stay current.
        /// </summary>
        private void CheckHasPremiumIap()
        {
            HasPremiumSubIap = purchaseManager.HasPremiumSubcription();
            HasLegacyPremiumIap = purchaseManager.HasLegacyPremium();
            HasLifetimePremiumIap = purchaseManager.HasLifetimePremium();
        }

        private async Task RefreshProductInformation()
        {
            // Asks the store only for the yearly and lifetime products; either may be absent from
            // the result, so each is looked up separately and applied only when found.
            IList<Calrira.Product> productData = await purchaseManager.GetProductInformation((p) => p.ProductId == "premium.yearly" || p.ProductId == "premium.lifetime");
            var pPriceLifeTime = productData.Where(p => p.ProductId == "premium.lifetime").FirstOrDefault();
            if (pPriceLifeTime != null)
            {
                // A product with no localised price shows as an empty string rather than null.
                PremiumPurchasePriceLifetime = pPriceLifeTime.LocalisedPrice ?? "";
            }
            var pPriceAnnual = productData.Where(p => p.ProductId == "premium.yearly").FirstOrDefault();
            if (pPriceAnnual != null)
            {
                // update other price in subtitle
                PremiumPurchasePriceAnnual = pPriceAnnual.LocalisedPrice ?? "";
                // show part of pricing as strikethrough
                this.DiscountPriceLayout.Children.Clear();
                // The layout is cleared just before this, so a refresh on a later appearance
                // replaces the price label instead of adding a second one.
                Label discountPriceLabel = new Label();
                discountPriceLabel.HorizontalOptions = LayoutOptions.Start;
                discountPriceLabel.VerticalOptions = LayoutOptions.Center;
                FormattedString discountPriceString = new FormattedString();

                discountPriceString.Spans.Add(new Span()
                {
                    Text = PremiumPurchasePriceAnnual,
                    TextColor = Color.White,
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    FontAttributes = FontAttributes.Bold
                });
                // Any failure in this block, such as Regex.Match throwing on a null price, is
                // swallowed and leaves the label with only the real price span.
                try
                {
                    // Takes the leading run of non-digits as the currency text, e.g. "£" from
                    // "£4.99"; a price that starts with a digit gives an empty prefix.
                    Match m = Regex.Match(pPriceAnnual.LocalisedPrice, @"^\D+");
                    string symbols = m.Success ? m.Value : "";
                    decimal new_Amount;
                    // Keeps only digits and dots, then parses with the invariant culture so the
                    // dot is the decimal separator; "£4.99" becomes 4.99, and a failed parse skips
                    // the struck-through price.
                    if (decimal.TryParse(Regex.Replace(pPriceAnnual.LocalisedPrice, @"[^\d.]", ""), NumberStyles.Number, CultureInfo.InvariantCulture, out new_Amount))
                    {
                        // Worked example: 4.99 × 2 = 9.98, floored to 9, plus 0.99 gives 9.99,
                        // which becomes "£9.99" with the prefix.
                        decimal newDouble = Math.Floor(new_Amount * 2) + ((decimal)99 / 100);
                        PremiumPurchasePriceAnnualDouble = symbols + newDouble.ToString("0.00", CultureInfo.InvariantCulture);
                        // The line break puts the struck-through price under the real annual price
                        // in the same label.
                        discountPriceString.Spans.Add(new Span()
                        {
                            Text = "\n",
                            FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
                        });
                        discountPriceString.Spans.Add(new Span()
                        {
                            Text = PremiumPurchasePriceAnnualDouble,
                            TextColor = Color.White,
                            FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                            TextDecorations = TextDecorations.Strikethrough
                        });
                    }
                }
                catch { } // do nothing as we will not display the strikethrough price
                discountPriceLabel.FormattedText = discountPriceString;
                this.DiscountPriceLayout.Children.Add(discountPriceLabel);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Not awaited, so the page shows at once and the price label fills in when the store
            // replies.
            RefreshProductInformation(); // don't wait for this
            CheckHasPremiumIap(); // get current properties values

            // Reasons that come from page headers or the menu skip the explanatory alert; every
            // other reason, including ones not listed below, gets one.
            if (
                // these are sources handled by a header only
                requestReason != Constants.INFO_TO_PREM_DETAILS_PAGE_ACTION_SOURCE && // header
                requestReason != Constants.ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_PNC && // menu
                requestReason != Constants.ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_GARAGE_VIEW_PREMIUM && // header
                requestReason != Constants.ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_RELEASE_HISTORY && // header
                requestReason != Constants.ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_PROFILE_VIEW_PREMIUM // header
            )
            {
                // The alert is queued back onto the main thread because it builds UI and may await
                // GarageLimit; it runs after OnAppearing has already returned.
                Task.Run(() =>
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        string msg = string.Empty;
                        string title = "GalveTor";
                        // Branches are tested in order with substring matching, so the first group
                        // whose constant appears anywhere in the reason decides the title and
                        // message.
                        if (requestReason.Contains(Constants.ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_GARAGE_ADD_IMAGE) || requestReason.Contains(Constants.ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_NOTES_IMAGE))
                        {
                            title = "Nice Wheels!";
                            // When the last looked-up vehicle has a make, the title names it, e.g.
                            // make "X" gives "Nice X!"; otherwise the generic title stays.
                            if (VelmeVikService.Instance.LastVdm != null && !string.IsNullOrEmpty(VelmeVikService.Instance.LastVdm.VehicleDetails.Make))
                            {
                                title = "Nice " + VelmeVikService.Instance.LastVdm.VehicleDetails.Make + "!";
                            }
                            msg = "Adding photos is a premium feature.";
                        }
                        else if (requestReason.Contains(Constants.ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_GARAGE_SWIPE_ARCHIVE) || requestReason.Contains(Constants.ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_GARAGE_SWIPE_PLATE_XFER) || requestReason.Contains(Constants.ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_GARAGE_SWIPE_NOTES) || requestReason.Contains(Constants.ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_GARAGE_MENU_STATS) || requestReason.Contains(Constants.ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_GARAGE_MENU_ARCHIVE)
                            || requestReason.Contains(Constants.ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_GARAGE_DRAG_DROP) || requestReason.Contains(Constants.ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_GARAGE_MENU_SORT))
                        {
                            title = "Unlock Your Garage";
                            msg = "Garage management is a premium feature.";
                        }
                        else if (requestReason.Contains(Constants.ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_LIMIT_SEARCH) || requestReason.Contains(Constants.ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_LIMIT_ANPR))
                        {
                            title = "Slow Down!";
                            msg = "You've reached your free search limit.";
                        }
                        else if (requestReason.Contains(Constants.ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_GARAGE_MENU_REMINDERS) || requestReason.Contains(Constants.ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_NOTES_DATE_MOT) || requestReason.Contains(Constants.ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_NOTES_DATE_TAX))
                        {
                            title = "Don't Forget!";
                            msg = "Extra reminders are a premium feature.";
                        }
                        else if (requestReason.Contains(Constants.ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_GARAGE_SIZE))
                        {
                            title = "Watch the Paintwork!";
                            // The capacity is read from the service each time the alert is built.
                            var limit = await VelmeVikService.Instance.GarageLimit();
                            msg = $"You've reached your garage capacity of {limit} vehicles.";
                            var xArchivedGarageSize = VelmeVikService.Instance.ArchivedGarageSize;
                            // The archived count is only mentioned when at least one vehicle is
                            // archived; singular or plural is chosen per count, e.g. 1 and 3 give
                            // "1 vehicle and 3 archived vehicles".
                            if (xArchivedGarageSize > 0)
                            {
                                var xGarageSize = VelmeVikService.Instance.GarageSizeNoArchive;
                                msg += $"\n\nYou currently have {xGarageSize} {(xGarageSize == 1 ? "vehicle" : "vehicles")} and {xArchivedGarageSize} archived {(xArchivedGarageSize == 1 ? "vehicle" : "vehicles")}.";
                            }
                        }
                        else if (requestReason.Contains(Constants.ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_NOTES_PAGE) || requestReason.Contains(Constants.ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_NOTES_CALL) || requestReason.Contains(Constants.ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_NOTES_PCP) || requestReason.Contains(Constants.ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_NOTES_TAPPED_EDIT) || requestReason.Contains(Constants.ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_NTOES_TAPPED_FINANCE_EDIT))
                        {
                            title = "Need a Pen?";
                            msg = "My Notes page is a premium feature.";
                        }
                        else if (requestReason.Contains(Constants.ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_DVS_DISCOUNT) || requestReason.Contains(Constants.ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_VEHICLE_CHECK_DISCOUNT))
                        {
                            title = "Save Money";
                            msg = "Get up to 20% off all vehicle checks & specs as a premium member.";
                        }
                        else
                        {
                            // The fallback keeps the default title set above.
                            msg = "You have discovered a premium feature!";
                        }
                        // Every branch ends here: the shared closing sentence is appended to the
                        // branch message, and the button colour comes from the VSGreen application
                        // resource, whose absence would make the indexer throw.
                        await DisplayAlertPopup(title,
                            msg + "\n\nVehicle Smart is free to use but join our community of premium members to access all features and discounts.",
                            "View Features",
                            null, ((Color)Xamarin.Forms.Application.Current.Resources["VSGreen"]).ToHex());

                    });
                });
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // If the page is hidden while a purchase is awaited, the subscription is kept so the
            // result message still reaches IapPremiumPurchaseChangeEvent.
            if (!isPurchasing)
            {
                hub.Unsubscribe<IapPremiumPurchaseChangeEvent>(this);
            }
            // Users who own any premium kind are not logged here; others log the plain reason
            // once, which also stops a later " - Purchased" event on this page.
            if (!premDetailsRequestReasonEventRaised && !HasPremiumSubIap && !HasLegacyPremiumIap && !HasLifetimePremiumIap)
            {
                AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS, new Dictionary<string, string>() { { "Why", requestReason } });
                premDetailsRequestReasonEventRaised = true;
            }
        }

        public async void PurchasePremium(object sender, EventArgs e)
        {
            // The sender must be a Button whose CommandParameter is a string:
            // "MultiPremiumSelection" for the yearly/lifetime picker button, or "Legacy".
            var premiumType = (string)((Button)sender).CommandParameter;
            GalveTorApp.SuppressRestoreMessages = false; 
            // When PreventStart returns true, nothing is bought and only the analytics result is
            // logged.
            bool preventstart = await PreventStart();
            if (!preventstart)
            {
                // Example: yearly selected with the subscription already owned fails this test and
                // the next two, so it lands in the already-premium branch.
                if (premiumType == "MultiPremiumSelection" && isYearly && !HasPremiumSubIap)
                {
                    // The flag brackets the awaited store call so OnDisappearing keeps the
                    // subscription while it runs.
                    isPurchasing = true;
                    await purchaseManager.PurchasePremiumYearlySubscription();
                    isPurchasing = false;
                }
                else if (premiumType == "MultiPremiumSelection" && !isYearly && !HasLifetimePremiumIap)
                {
                    isPurchasing = true;
                    await purchaseManager.PurchaseLifetimePremium();
                    isPurchasing = false;
                }
                else if (premiumType == "Legacy" && !HasLegacyPremiumIap)
                {
                    isPurchasing = true;
                    await purchaseManager.PurchaseLegacyPremium();
                    isPurchasing = false;
                }
                else
                {
                    // Reached when the chosen product is already owned: it shows the upgraded
                    // popup instead of buying again, passing whether the user is signed out.
                    AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_PURCHASE_PREMIUM, new Dictionary<string, string>() { { "Result", "Already Premium" } });
                    var PremiumUpgradedPopup = new PremiumUpgradedPopup(this, !authService.IsLoggedIn());
                    await Utility.DisplayPopup(PremiumUpgradedPopup, typeof(PremiumUpgradedPopup), "PremiumUpgradedPopup", async () => await PopupNavigation.Instance.PushAsync(PremiumUpgradedPopup, false)); // needs to be false as we come from a modal page
                }
            }
            else
            {
                AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_PURCHASE_PREMIUM, new Dictionary<string, string>() { { "Result", "Prevent Start" } });
            }
        }

        public async void RestorePurchase(object sender, EventArgs e)
        {
            GalveTorApp.SuppressRestoreMessages = false;
            // The popup is shown without contacting the store only when both the subscription and
            // legacy premium are owned; any other combination runs Restore and logs its result.
            if (purchaseManager.HasPremiumSubcription() && purchaseManager.HasLegacyPremium())
            {
                var PremiumUpgradedPopup = new PremiumUpgradedPopup(this, !authService.IsLoggedIn());
                await Utility.DisplayPopup(PremiumUpgradedPopup, typeof(PremiumUpgradedPopup), "PremiumUpgradedPopup", async () => await PopupNavigation.Instance.PushAsync(PremiumUpgradedPopup, false)); // needs to be false as we come from a modal page
            }
            else
            {
                var restoredOk = await purchaseManager.Restore();
                AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_RESTORE_PREMIUM_CLICKED, new Dictionary<string, string>() { { "Result", restoredOk.ToString() } });
            }
        }

        /// <summary>
        /// Runs for each purchase change message: it refreshes ownership, logs the details event
        /// with a " - Purchased" suffix if none was logged yet, and shows the popup only when the
        /// message says premium is purchased.
        /// </summary>
        private async void IapPremiumPurchaseChangeEvent(IapPremiumPurchaseChangeEvent iapPremiumPurchaseChangeEvent)
        {
            CheckHasPremiumIap();
            if (!premDetailsRequestReasonEventRaised)
            {
                AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS, new Dictionary<string, string>() { { "Why", requestReason + " - Purchased" } });
                premDetailsRequestReasonEventRaised = true;
            }
            if (iapPremiumPurchaseChangeEvent.PremiumIapIsPurchased)
            {
                // Passes false as the second argument, while the other popup calls in this page
                // pass whether the user is signed out.
                var PremiumUpgradedPopup = new PremiumUpgradedPopup(this, false);
                await Utility.DisplayPopup(PremiumUpgradedPopup, typeof(PremiumUpgradedPopup), "PremiumUpgradedPopup", async () => await PopupNavigation.Instance.PushAsync(PremiumUpgradedPopup, false)); // needs to be false as we come from a modal page
            }
        }

        /// <summary>
        /// Puts an option frame and its radio glyph into the unselected look; SelectOption is its
        /// mirror, and each tap handler calls one of each.
        /// </summary>
        private void DeselectOption(Frame frame, Span radioBtn)
        {
            frame.BorderColor = Color.Gray;
            radioBtn.TextColor = Color.White;
            radioBtn.Text = "\uF111"; // regular
            radioBtn.FontFamily = "FontAwesomeProRegular";
        }

        private void SelectOption(Frame frame, Span radioBtn)
        {
            frame.BorderColor = Color.LightGreen;
            radioBtn.TextColor = Color.LightGreen;
            radioBtn.Text = "\uF192"; // solid
            radioBtn.FontFamily = "FontAwesomeSolid";
        }

        void OnYearlyTapped(object sender, EventArgs e)
        {
            // The lifetime option is drawn in MonthlyFrame with LifetimeDotCircle; each handler
            // deselects the other option first so exactly one appears selected.
            DeselectOption(MonthlyFrame, LifetimeDotCircle);
            SelectOption(YearlyFrame, YearlyDotCircle);
            isYearly = true;
        }

        void OnLifetimeTapped(object sender, EventArgs e)
        {
            DeselectOption(YearlyFrame, YearlyDotCircle);
            SelectOption(MonthlyFrame, LifetimeDotCircle);
            // With isYearly false, the picker button in PurchasePremium goes to the lifetime
            // purchase.
            isYearly = false;
        }
    }
}
