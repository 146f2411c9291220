/*
 * Builds and drives the vehicle details page: status colours, the tax and MOT panels, purchase
 * prices, the promo and stolen-status visuals, and hub event handling. The constructor prepares
 * gradient brushes, stores services, loads the XAML, starts looping animations and subscribes to
 * hub events, then binds the page to itself. OnAppearing restores pending-quote state, applies any
 * stored premium revoke, refreshes prices and decides whether to show the promo icon.
 * RefreshTaxStatus and RefreshMotStatus recolour their frames from Vdm, with SetTax as the single
 * writer of the tax panel. Purchase and auth events recompute the premium flags, which decide
 * through RefreshProductInformation which price the Detailed Spec button shows.
 */
using Ninject;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using System.Linq;
using Calrira;
using GalveTor.Services;
using System;
using Version.Plugin;

using Xamarin.Essentials;

using GalveTor.Models.Entities;
using GalveTor.Controls;

using PubSub;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.ComponentModel;

namespace GalveTor {

    public partial class VehicleDetailsPage : BaseContentPage {

        /// <summary>
        /// Bound flag for the promo icon. OnAppearing sets it when a running campaign has not been
        /// viewed, and ToggleNavigationDrawer clears it once the drawer is opened.
        /// </summary>
        public bool DisplayPromoIcon {
            get { return _DisplayPromoIcon; }
            set {
                SetField(ref _DisplayPromoIcon, value);
            }
        }

        /// <summary>
        /// Holds the SimpleService passed to the constructor. The separate simpleService field,
        /// which OnAppearing and ToggleNavigationDrawer use, is a new instance the constructor
        /// creates.
        /// </summary>
        public SimpleService SimpleService { get; }

        /// <summary>
        /// Bindable command whose bool parameter is passed straight on to
        /// DisplayLoginAndRegisterPopup.
        /// </summary>
        public System.Windows.Input.ICommand DisplayLogInAndReigsterPopupCommand { get; protected set; }


        public VehicleDetailsPage(VehicleCheckPage _VehicleCheckPage, ILocalStorageService _storageService, SimpleService _simpleService, AuthService _authService) {

            simpleService = new SimpleService();

            
             
            // All five brushes run left to right, from x 0 to x 1, and start with no stops; their
            // stops are copied in further down, once the stop collections exist.
            GreenGradientBrush = new Xamarin.Forms.LinearGradientBrush
            {
                StartPoint = new Point(0, 0),
                EndPoint = new Point(1, 0)
            };

            RedGradientBrush = new Xamarin.Forms.LinearGradientBrush
            {
                StartPoint = new Point(0, 0),
                EndPoint = new Point(1, 0)
            };

            AmberGradientBrush = new Xamarin.Forms.LinearGradientBrush
            {
                StartPoint = new Point(0, 0),
                EndPoint = new Point(1, 0)
            };

            GreyGradientBrush = new Xamarin.Forms.LinearGradientBrush
            {
                StartPoint = new Point(0, 0),
                EndPoint = new Point(1, 0)
            };

            StolenGradientBrush = new Xamarin.Forms.LinearGradientBrush
            {
                StartPoint = new Point(0, 0),
                EndPoint = new Point(1, 0)
            };


            // Each stop collection lists the light colour at offset 1 first and the dark colour at
            // offset 0 second; the copy loops below reverse that order.
            StolenBlueGradientStops = new GradientStopCollection
            {
                new GradientStop { Color = Color.FromHex("#002998"), Offset = 1f },
                new GradientStop { Color = Color.FromHex("#021F70"), Offset = 0f }
            };

            RedGradientStops = new GradientStopCollection
            {
                new GradientStop { Color = (Color)Application.Current.Resources["StatusRed"], Offset = 1f },
                new GradientStop { Color = (Color)Application.Current.Resources["StatusRedDarkGradient"], Offset = 0f }
            };


            AmberGradientStops = new GradientStopCollection
            {
                new GradientStop { Color = (Color)Application.Current.Resources["StatusAmber"], Offset = 1f },
                new GradientStop { Color = (Color)Application.Current.Resources["StatusAmberDarkGradient"], Offset = 0f }
            };

            GreenGradientStops = new GradientStopCollection
            {
                new GradientStop { Color = (Color)Application.Current.Resources["StatusGreen"], Offset = 1f },
                new GradientStop { Color = (Color)Application.Current.Resources["StatusGreenDarkGradient"], Offset = 0f }
            };

            GreyGradientStops = new GradientStopCollection
            {
                new GradientStop { Color = (Color)Application.Current.Resources["StatusGrey"], Offset = 1f },
                new GradientStop { Color = (Color)Application.Current.Resources["StatusGreyDarkGradient"], Offset = 0f }
            };

            // Initialize detailedvehiclespec price string to the default
            _DetailedVehicleSpecPriceString = DETAILED_SPEC_PRICE_PREFIX;
            // Fallback values that the bound fields hold until vehicle data sets them.
            _TaxCaretTextColour = Color.White;
            _DateOfReg = "Not Available";
            _VehicleAge = "Not Available";
            _StolenStatusColour = (Color)Application.Current.Resources["StatusGrey"];
            _FinanceTextColour = Color.Gray;
            _TitleIcon = "\uF1B9";
            _ScrollViewMarginHeight = new Thickness(0);
         
            // Created empty here because AnimateDetailedVehicleSpecButton adds its two child
            // animations to this instance.
            DetailedVehicleSpecButtonAnimation = new Animation();
            this.VehicleCheckPage = _VehicleCheckPage;
            StorageService = _storageService;
            SimpleService = _simpleService;
            AuthService = _authService;

            // Each brush is cleared, then every stop is inserted at index 0. For green, the
            // collection [StatusGreen at 1, StatusGreenDarkGradient at 0] ends up in the brush as
            // [dark at 0, green at 1], so the dark shade sits at the left edge and the lighter one
            // at the right.
            GreenGradientBrush.GradientStops.Clear();

            foreach (GradientStop g in GreenGradientStops)
            {
                GreenGradientBrush.GradientStops.Insert(0, g);
            }

            RedGradientBrush.GradientStops.Clear();

            foreach (GradientStop gradientStop in RedGradientStops)
            {
                RedGradientBrush.GradientStops.Insert(0, gradientStop);
            }

            AmberGradientBrush.GradientStops.Clear();

            foreach (GradientStop gradientStop in AmberGradientStops)
            {
                AmberGradientBrush.GradientStops.Insert(0, gradientStop);
            }

            GreyGradientBrush.GradientStops.Clear();

            foreach (GradientStop gradientStop in GreyGradientStops)
            {
                GreyGradientBrush.GradientStops.Insert(0, gradientStop);
            }

            StolenGradientBrush.GradientStops.Clear();

            foreach (GradientStop gradientStop in StolenBlueGradientStops)
            {
                StolenGradientBrush.GradientStops.Insert(0, gradientStop);
            }

            // This must run before the animations and the StatusBar hook below, because they use
            // elements declared in the XAML: VehicleCheckShield, DetailedVehicleSpecButton and
            // StatusBar.
            InitializeComponent();

            AnimateVehicleCheckShield();
            AnimateDetailedVehicleSpecButton();

            // AuthResponse and IapPremiumPurchaseChangeEvent both end in UpdatePremiumAndLoggedIn,
            // so the premium flags and the shown Detailed Spec price follow login and purchase
            // changes.
            hub.Subscribe<ViewVehicleDetailsEvent>(this, HandleViewVehicleDetailsEvent);
            hub.Subscribe<ConfusedPushEvent>(this, HandleConfusedPushEvent);
            hub.Subscribe<ToggleVehicleInGarageEvent>(this, HandleToggleVehicleInGarageEvent);
            hub.Subscribe<IapConsumableEvent>(this, HandleIapConsumableEvent);
            hub.Subscribe<AuthResponse>(this, HandleAuthResponse);
            hub.Subscribe<IapPremiumPurchaseChangeEvent>(this, this.IapPremiumPurchaseChangeEvent);

            // Only IsShowing changes matter; StatusBar_PropertyChanged ignores every other
            // property.
            StatusBar.PropertyChanged += StatusBar_PropertyChanged;
            DisplayLogInAndReigsterPopupCommand = new Command<bool>(param => this.DisplayLoginAndRegisterPopup(param));
            // The page is its own binding context, so XAML bindings read the properties declared
            // on this class.
            BindingContext = this;


            LoadAppReviewRequestData();
        }

        // cheesy animation to indicate call to action to purchase DVS, looks like the shield is being viewed from the side
        private void AnimateVehicleCheckShield()
        {
            // rotate the image on its y axis to appear like its being viewed from the sides
            Animation animateYAxis = new Animation((v) => VehicleCheckShield.RotationY = v, 0, 360, Xamarin.Forms.Easing.Linear);

            // With a 16 ms tick, one 2000 ms turn takes about 125 frames per 360 degree spin.
            // Because repeat returns true, the spin loops until it is aborted by name.
            animateYAxis.Commit(this, "VehicleCheckShieldAnimation", 16, 2000, repeat: () => true, finished: (v, b) =>
            {
                // set image rotation back to 0 when finish animation
                VehicleCheckShield.RotationY = 0;
            });
        }

        // a very simple animation which just changes the scale of the button to give the impression of a pulse
        private void AnimateDetailedVehicleSpecButton()
        {
            // The button scales between 95% and 100% of its size. Each half of the 1250 ms cycle
            // takes 625 ms.
            Animation scaleUpAnimation = new Animation((v) => DetailedVehicleSpecButton.Scale = v, 0.95, 1);
            Animation scaleDownAnimation = new Animation((v) => DetailedVehicleSpecButton.Scale = v, 1, 0.95);

            // add animations at different point in timeframe
            // scaleUpAnimation in first half of timeframe, scaleDownAnimation in second half
            DetailedVehicleSpecButtonAnimation.Add(0, 0.5, scaleUpAnimation);
            DetailedVehicleSpecButtonAnimation.Add(0.5, 1, scaleDownAnimation);

            // commit animation to update at 16ms for 1250ms, repeat endlessly
            DetailedVehicleSpecButtonAnimation.Commit(this, "DetailedVehicleSpecButtonAnimation", 16, 1250, repeat: () => true, finished: (v, b) =>
            {
                // unused
            });
        }


        /// <summary>
        /// Row 0 of PageGrid reserves 22 units while the status bar shows and collapses to 0 when
        /// it is hidden. OnAppearing and IsShowing changes both call this.
        /// </summary>
        private void UpdateLayoutForStatusBar()
        {
            if (!StatusBar.IsShowing)
            {
                PageGrid.RowDefinitions[0].Height = 0;
                return;
            }
            PageGrid.RowDefinitions[0].Height = 22;
        }

        private void StatusBar_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsShowing")
            {
                UpdateLayoutForStatusBar();
            }
        }

        /// <summary>
        /// LatestMotFail is reset first, so it is true only when ValidMot holds, at least one MOT
        /// record exists and the first record has a false TestResult. An empty list leaves it
        /// false.
        /// </summary>
        private void CheckLatestMotIsFail()
        {
            LatestMotFail = false;

            if (ValidMot && Vdm.VehicleMotData.Count > 0 && !Vdm.VehicleMotData[0].TestResult)
            {
                LatestMotFail = true;
            }
        }

        private void IapPremiumPurchaseChangeEvent(IapPremiumPurchaseChangeEvent iapPremiumPurchaseChangeEvent)
        {
            UpdatePremiumAndLoggedIn();
        }

        private void HandleConfusedPushEvent(ConfusedPushEvent obj)
        {
            // The handler shows popups, so its work is posted to the main thread whatever thread
            // published the message.
            Device.BeginInvokeOnMainThread(async () =>
            {
                // The handler only reacts while a VehicleDetailsPage is the current page;
                // otherwise the push is dropped here.
                if (GalveTorApp.GetCurrentPage().GetType().Equals(typeof(VehicleDetailsPage)))
                {
                    // For this vehicle the user chooses between opening the quote now and leaving
                    // QuotePending set. A push for another registration just shows its own title
                    // and message.
                    if (Vdm.VehicleDetails.Registration.Equals(obj.Reg))
                    {
                        bool result = await DisplayAlertPopup("GalveTor", "There is Quick Quote available for " + obj.Reg + "\n\nWould you like to view it?", "Yes", "No, thanks");
                        if (result == true)
                        {
                            await DisplayInsuranceQuotePage(true);
                        }
                        else
                        {
                            QuotePending = true;
                        }
                    }

                    else
                    {
                        await DisplayAlertPopup(obj.Title, obj.Message, "OK");
                    }

                }
            });
        }

        /// <summary>
        /// A null response is ignored; any other response triggers a recheck of premium and login
        /// state.
        /// </summary>
        private void HandleAuthResponse(AuthResponse authResponse) {

            if (authResponse != null) {

                UpdatePremiumAndLoggedIn();
            }
        }

        /// <summary>
        /// HasPremiumIAP must be set before RefreshProductInformation runs, because that method
        /// picks the discounted or the full price from this flag. The combined flag also needs
        /// AuthService.IsLoggedIn().
        /// </summary>
        private async void UpdatePremiumAndLoggedIn()
        {
            HasPremiumIAP = (await NinjectKernel.Instance.kernel.Get<IObjectFactory>().GetPurchaseManager()).HasAnyPremium();
            HasPremiumIAPAndLoggedIn = AuthService.IsLoggedIn() && HasPremiumIAP;
            RefreshProductInformation();
        }

        /// <summary>
        /// The frame starts red and turns green only when ValidMot is true.
        /// </summary>
        private void RefreshMotStatus()
        {
            MotColourFrame.Background = RedGradientBrush;

            if (ValidMot)
            {
                MotColourFrame.Background = GreenGradientBrush;
            }
        }

        /// <summary>
        /// Both flags and the grey "Tax Data Not Available" panel are reset first, so any path
        /// below that sets nothing leaves the panel grey. For a taxed vehicle, the calculated tax
        /// date wins over VehicleDetails.TaxDueDate.
        /// </summary>
        private void RefreshTaxStatus()
        {
            try
            {
                NoValidTax = false;
                NoValidTaxOrIsSorn = false;
                SetTax(GreyGradientBrush, "Tax Data Not Available", " ", "\uF057", Color.Transparent);

                if (Vdm.VehicleDetails.Taxed == true)
                {
                    if (Vdm.CalculatedTax != null &&
                        Vdm.CalculatedTax.TaxDate.HasValue)
                    {
                        // A due date equal to today still counts as taxed. For a date 30 days
                        // ahead the subtitle becomes "Tax due: <date> • 30 days", and for today it
                        // ends " • 0 days".
                        if (DateTime.Compare(Vdm.CalculatedTax.TaxDate.Value, DateTime.Today) >= 0)
                        {
                            string strTaxDueDate = String.Format("Tax due: {0:dd MMM yyyy}", Vdm.CalculatedTax.TaxDate.Value);
                            string strTaxStatusTitle = (Vdm.CalculatedTax.TaxDate.Value - DateTime.Today).Days.ToString();
                            strTaxStatusTitle = strTaxStatusTitle.Insert(0, " • ");
                            strTaxStatusTitle = strTaxStatusTitle.Insert(strTaxStatusTitle.Length, " days");
                            strTaxDueDate += strTaxStatusTitle;

                            SetTax(GreenGradientBrush, "Taxed", strTaxDueDate, "\uF058", Color.White);
                        }
                        else
                        {
                            string strCheckDate = String.Format("Tax due: {0:dd MMM yyyy}", Vdm.CalculatedTax.TaxDate.Value);

                            SetTax(RedGradientBrush, "Untaxed", strCheckDate, "\uF057", Color.White);

                            // Every red result sets both flags; only the SORN case further down
                            // sets NoValidTaxOrIsSorn on its own.
                            NoValidTax = true;
                            NoValidTaxOrIsSorn = true;
                        }
                    }
                    else if (Vdm.VehicleDetails.TaxDueDate.HasValue)
                    {
                        // Without a calculated date, the same green or red test runs on
                        // VehicleDetails.TaxDueDate. If neither date exists, the panel stays grey.
                        if (DateTime.Compare(Vdm.VehicleDetails.TaxDueDate.Value, DateTime.Today) >= 0)
                        {
                            string strTaxDueDate = String.Format("Tax due: {0:dd MMM yyyy}", Vdm.VehicleDetails.TaxDueDate.Value);
                            string strTaxStatusTitle = (Vdm.VehicleDetails.TaxDueDate.Value - DateTime.Today).Days.ToString();
                            strTaxStatusTitle = strTaxStatusTitle.Insert(0, " • ");
                            strTaxStatusTitle = strTaxStatusTitle.Insert(strTaxStatusTitle.Length, " days");
                            strTaxDueDate += strTaxStatusTitle;

                            SetTax(GreenGradientBrush, "Taxed", strTaxDueDate, "\uF058", Color.White);
                        }
                        else
                        {
                            string strCheckDate = String.Format("Tax due: {0:dd MMM yyyy}", Vdm.VehicleDetails.TaxDueDate.Value);

                            SetTax(RedGradientBrush, "Untaxed", strCheckDate, "\uF057", Color.White);

                            NoValidTax = true;
                            NoValidTaxOrIsSorn = true;
                        }
                    }
                }
                else
                {
                    // For an untaxed vehicle, a calculated date matters only once it has passed. A
                    // future calculated date leaves the panel grey, and the DvlaResults branch is
                    // then skipped.
                    if (Vdm.CalculatedTax != null &&
                        Vdm.CalculatedTax.TaxDate.HasValue)
                    {
                        if (DateTime.Compare(Vdm.CalculatedTax.TaxDate.Value, DateTime.Today) < 0)
                        {
                            string strCheckDate = String.Format("Tax due: {0:dd MMM yyyy}", Vdm.CalculatedTax.TaxDate.Value);

                            SetTax(RedGradientBrush, "Untaxed", strCheckDate, "\uF057", Color.White);

                            NoValidTax = true;
                            NoValidTaxOrIsSorn = true;
                        }
                    }
                    else if (Vdm.VehicleDetails.DvlaResults == true)
                    {
                        // The checks run in order. A due date decides green or red. With no due
                        // date, IsSorn true gives the amber SORN panel, IsSorn null leaves it
                        // grey, and NotTaxedForOnRoadUse is reached only when IsSorn is false.
                        if (Vdm.VehicleDetails.TaxDueDate.HasValue)
                        {
                            if (DateTime.Compare(Vdm.VehicleDetails.TaxDueDate.Value, DateTime.Today) >= 0)
                            {
                                string strTaxDueDate = String.Format("Tax due: {0:dd MMM yyyy}", Vdm.VehicleDetails.TaxDueDate.Value);
                                string strTaxStatusTitle = (Vdm.VehicleDetails.TaxDueDate.Value - DateTime.Today).Days.ToString();
                                strTaxStatusTitle = strTaxStatusTitle.Insert(0, " • ");
                                strTaxStatusTitle = strTaxStatusTitle.Insert(strTaxStatusTitle.Length, " days");
                                strTaxDueDate += strTaxStatusTitle;

                                SetTax(GreenGradientBrush, "Taxed", strTaxDueDate, "\uF058", Color.White);
                            }
                            else
                            {
                                string strCheckDate = String.Format("Tax due: {0:dd MMM yyyy}", Vdm.VehicleDetails.TaxDueDate.Value);

                                SetTax(RedGradientBrush, "Untaxed", strCheckDate, "\uF057", Color.White);

                                NoValidTax = true;
                                NoValidTaxOrIsSorn = true;
                            }
                        }
                        else if (Vdm.VehicleDetails.TaxDueDate == null &&
                                 Vdm.VehicleDetails.IsSorn == true)
                        {
                            SetTax(AmberGradientBrush, "SORN", "Registered as off the road", "\uF06A", Color.White);
                            NoValidTaxOrIsSorn = true;
                        }
                        else if (Vdm.VehicleDetails.TaxDueDate == null &&
                                 Vdm.VehicleDetails.IsSorn == null)
                        {
                            // do nothing because some vehicles wont have this data
                        }
                        else if (Vdm.VehicleDetails.NotTaxedForOnRoadUse == true)
                        {
                            SetTax(GreenGradientBrush, "Not Taxed For On Road Use", " ", "\uF058", Color.Transparent);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A failure is reported to analytics, and the user is offered a support email that
                // carries the registration and the exception message. The panel keeps whatever was
                // set before the failure.
                AnalyticsManager.HandleException(Constants.EXCEPTION_SUMMARY_PROBLEM_CALCULATING_TAX_STATUS, this, e);
                AlertSendEmail("GalveTor", "Sorry, an error occurred\n\nPlease email us if you need support", "Caught Exception", "VehicleDetailsPage.RefreshTaxStatus()" + "\n\n" + Vdm.VehicleDetails.Registration + "\n\n" + e.Message);
            }
        }

        /// <summary>
        /// Single writer for the tax panel: it sets the frame background and the four bound values
        /// for title, subtitle, icon and caret colour.
        /// </summary>
        private void SetTax(LinearGradientBrush backgroundColour, string title, string subTitle, string taxIcon, Color caretColour)
        {
            TaxColourFrame.Background = backgroundColour;

            TaxStatusTitle = title;
            TaxStatusSubtitle = subTitle;
            TaxStatusIcon = taxIcon;
            TaxCaretTextColour = caretColour;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // In some instances the Insurance quote is not available within this context the first time this page is appears e.g. Clicking a link in a push notification
            // when the app has been closed and restarting This model is updated by a push event and the field was changed before this object was bound to the event.
            this.OnPropertyChanged("InsuranceQuote");
            this.OnPropertyChanged("HasInsuranceQuote");


            // Check if confused push event for this vehicle, if so show quote pending.
            ConfusedPushEvent storedConfusedPushEvent = PushManager.GetConfusedPushEvent(StorageService, Vdm.VehicleDetails.Registration);

            // A stored push for this registration means a quote is still waiting. The flag is
            // recomputed on every appearance.
            if (storedConfusedPushEvent != null)
            {
                QuotePending = true;
            }

            else
            {
                QuotePending = false;
            }


            // A revoke reason left in storage is handled once and then deleted, so later
            // appearances do not repeat it. The empty default means there is nothing to handle.
            string revokePremiumIapReason = StorageService.getValueAsString(Constants.STORAGE_KEY_APPSTART_PREM_REVOKED_REASON, "");
            PurchaseManager purchaseManager = await NinjectKernel.Instance.kernel.Get<IObjectFactory>().GetPurchaseManager();

            if (!string.IsNullOrEmpty(revokePremiumIapReason))
            {
                AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_RESTORE_PREMIUM_CLICKED, new Dictionary<string, string> { { "Source", "App Start Revoke" }, { "Result", "N/A" } });
                purchaseManager.HandlePremiumRevoke(revokePremiumIapReason, false, "");
                StorageService.deleteKey(Constants.STORAGE_KEY_APPSTART_PREM_REVOKED_REASON);
            }

            // Load product information for the currency seen on IAP
            RefreshProductInformation();

            // Startup Response
            StartupResponse startupResponse = await simpleService.GetStartupResponse(false, false);

            // Check that show promo is true, that the promo campaign is valid and that it is not displaying due to a system messge or startup message
            if (startupResponse != null &&
                startupResponse.Success &&
                !await PreventStart() &&
                string.IsNullOrEmpty(startupResponse.StartupMessage) &&
                string.IsNullOrEmpty(startupResponse.ServiceMessage) &&
                startupResponse.PromoEnabled
                )
            {
                ILocalStorageService storageService = NinjectKernel.Instance.kernel.Get<ILocalStorageService>();

                // Check to see if it has displayed the promo in the past
                if (!((bool)storageService.getValueAsBoolean("viewed-" + startupResponse.PromoCampaign, false)))
                {
                    // The icon is shown and spun only while the "viewed-" key for this campaign is
                    // unset; ToggleNavigationDrawer sets that key.
                    DisplayPromoIcon = true;
                    AnimatePromoIcon();
                }
            }

            UpdateLayoutForStatusBar();
        }

        protected async override void OnDisappearing()
        {
            base.OnDisappearing();

            // An open drawer is closed when the page disappears.
            if (IsDisplayingNavigationDrawer())
            {
                await HideNavigationDrawer(null, null);
            }
        }
        
        /// <summary>
        /// Asks for both Detailed Spec SKUs. Premium holders see the discounted price on the button
        /// and get DetailedSpecLevel from the discounted SKU; everyone else sees the full price and
        /// gets the full SKU. Both price strings are filled either way, as empty strings when a
        /// product is missing.
        /// </summary>
        private async Task RefreshProductInformation()
        {
            IList<Product> products = await (await NinjectKernel.Instance.kernel.Get<IObjectFactory>().GetPurchaseManager()).GetProductInformation(p => p.ProductId == "com.getgalvetor.galvetor.detailedvehiclespec" || p.ProductId == "detailedvehiclespec.discounted");

            if (HasPremiumIAP)
            {
                Product discountedDvsProductInfo = products.Where(p => p.ProductId == "detailedvehiclespec.discounted").FirstOrDefault();
                DetailedVehicleSpecDiscountedPriceString = discountedDvsProductInfo?.LocalisedPrice ?? "";

                // If the product is missing, the null price concatenates as empty, leaving
                // "Detailed Spec  ", and DetailedSpecLevel keeps its previous value.
                DetailedVehicleSpecPriceString = "Detailed Spec  " + discountedDvsProductInfo?.LocalisedPrice;
                if (discountedDvsProductInfo != null) DetailedSpecLevel = discountedDvsProductInfo.ProductId.ConvertAppStoreSkuToVehicleCheckTypeEnum();

                Product fullPriceDvsProductInfo = products.Where(p => p.ProductId == "com.getgalvetor.galvetor.detailedvehiclespec").FirstOrDefault();
                DetailedVehicleSpecFullPriceString = fullPriceDvsProductInfo?.LocalisedPrice ?? "";
                
            }
            else
            {
                Product fullPriceDvsProductInfo = products.Where(p => p.ProductId == "com.getgalvetor.galvetor.detailedvehiclespec").FirstOrDefault();
                DetailedVehicleSpecFullPriceString = fullPriceDvsProductInfo?.LocalisedPrice ?? "";

                DetailedVehicleSpecPriceString = "Detailed Spec  " + fullPriceDvsProductInfo?.LocalisedPrice;
                if (fullPriceDvsProductInfo != null) DetailedSpecLevel = fullPriceDvsProductInfo.ProductId.ConvertAppStoreSkuToVehicleCheckTypeEnum();

                Product discountedDvsProductInfo = products.Where(p => p.ProductId == "detailedvehiclespec.discounted").FirstOrDefault();
                DetailedVehicleSpecDiscountedPriceString = discountedDvsProductInfo?.LocalisedPrice ?? "";
            }
        }

        // a simple animation which continuously rotates the promo icon
        private void AnimatePromoIcon()
        {
            // One full turn every 2000 ms. Linear easing keeps the speed constant across loops.
            Animation rotateAnimation = new Animation((v) => PromoIcon.Rotation = v, 0, 360);

            rotateAnimation.Commit(this, "PromoIconAnimation", 16, 2000, repeat: () => true, easing: Easing.Linear, finished: (v, b) =>
            {
                // Ending at 360 looks the same as 0, so the icon stays upright after stopping.
                PromoIcon.Rotation = 360;
            });
        }

        // Stop animate promoicon
        private void DisableAnimatePromoIcon()
        {
            // Stops the animation by the name used in AnimatePromoIcon; the two names must match.
            this.AbortAnimation("PromoIconAnimation");
        }

        // Check the vehicle VIN for stolen status on user input
        async void CheckVehicleVIN(object sender, EventArgs e)
        {
            // The entry is prefilled with the stored chassis VIN when that has text, and input is
            // capped at 17 characters.
            string vin = await DisplayUserEntryPopup("VIN Check", "Enter the vehicle VIN to check the stolen status on the Police National Computer (PNC):", "VEHICLE VIN", (Vdm.PVD.UsefulInfo.ChassisVIN.Length > 0) ? Vdm.PVD.UsefulInfo.ChassisVIN : string.Empty, 17, Keyboard.Text, "Submit");

            // User cancelled check next check or no data entered
            if (vin == null || vin == string.Empty)
            {
                return;
            }

            // Only lengths over 10 are sent, so 11 to 17 characters pass and 10 gets the alert.
            // The VIN is uppercased and passed with false, whereas RefreshStolenStatus passes the
            // stored VIN with true.
            if (vin.Length > 10)
            {
                await VelmeVikService.Instance.UpdateTccPoliceStolen(Vdm, vin.ToUpper(), false);

                // Raised by name so bindings re-read the stolen colour after the update.
                OnPropertyChanged("StolenStatusColour");
            }
            else
            {
                await DisplayAlertPopup("GalveTor", "Please enter a valid vehicle VIN between 11 and 17 digits.", "OK");
            }
        }

        // Refresh the stolen status of the vehicle on user input
        async void RefreshStolenStatus(object sender, EventArgs e)
        {
            // reset override vin
            await VelmeVikService.Instance.UpdateTccPoliceStolen(Vdm, Vdm.PVD.UsefulInfo.ChassisVIN, true);
            OnPropertyChanged("StolenStatusColour");
        }

        private void AnimateStolenSiren()
        {
            // Sets the siren glyph before the fade starts.
            SirenLabel.Text = "\uE02E";

            // fade the siren icon out repeatedly to give a flashing effect
            Animation fadeAnimation = new Animation((v) => SirenLabel.Opacity = v, 1, 0);

            // Fades from fully visible to invisible each second and restarts, which reads as
            // flashing. DisableAnimateSiren aborts it by this name.
            fadeAnimation.Commit(this, "SirenAnimation", 16, 1000, repeat: () => true, easing: Easing.Linear, finished: (v, b) =>
            {
                // restore full opacity when finish animation
                SirenLabel.Opacity = 1;
            });
        }

        private void DisableAnimateSiren()
        {
            this.AbortAnimation("SirenAnimation");
        }

        //fires when this page's scrollview is scrolled, currently wanting to use this event to trigger the store review request
        private void OnScrollViewScrolled(object sender, EventArgs e) {

            // Ask for review shortly after they scroll down
            // scrolling view fires this method as they are opening page -> do not want to bother with ask review
            // use task delay to hope to ask for a review after they get to reading
            try {
                // Each scroll event starts its own delayed task. ReviewRequested is read and set
                // on the main thread, so only the first callback after the 500 ms delay calls
                // RequestReivew.
                Task.Run(async () => {
                    await Task.Delay(500);

                    Device.BeginInvokeOnMainThread(() => {

                        if (!ReviewRequested) {

                            RequestReivew();
                            ReviewRequested = true;
                        }
                    });
                });
            }
            catch (Exception ex) {
                AnalyticsManager.HandleException(Constants.EXCEPTION_SUMMARY_VEHICLE_DETAILS_PAGE_REQUEST_REVIEW_ERROR, this, ex);
                AlertSendEmail("GalveTor", "Sorry, an error occurred.\n\nPlease email us if you need support.", "Caught Exception", "VehicleDetailsPage.OnScrollViewScrolled()" + "\n\n" + ex.Message);
            }
        }
    }
}
