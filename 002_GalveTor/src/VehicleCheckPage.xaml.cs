/*
 * Shows one vehicle's check status and lets the user buy, restore, share, VIN-verify and get email
 * support for basic, advanced and salvage checks, drawing all vehicle data from the page's Vdm.
 * The page is its own BindingContext, so each property setter that goes through SetField updates
 * bindings directly. The constructor subscribes the page to hub events for vehicle details, garage
 * toggles, consumable purchases, auth responses and premium changes. A purchase starts in
 * PurchaseCheck, passes confirmation popups, then goes to PurchaseProduct, which checks server
 * availability before asking the purchase manager to buy. The store result comes back as an
 * IapConsumableEvent, which is filtered to this registration and passed to VehicleCheckReceived to
 * refresh the page on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using GalveTor.CustomRenderers;
using GalveTor.Models.Entities;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Ninject;
using GalveTor.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Application = Xamarin.Forms.Application;
using Color = Xamarin.Forms.Color;
 using Image = Xamarin.Forms.Image;
 using Point = Xamarin.Forms.Point;
 using Size = Xamarin.Forms.Size;

namespace GalveTor
{
    public partial class VehicleCheckPage : BaseContentPage
    {
        /// <summary>
        /// Shared across every page instance and incremented once per constructor call, so
        /// currentInstanceCounter holds this page's creation number; the third page built records
        /// 3.
        /// </summary>
        private static int instances;
        private int currentInstanceCounter;
        /// <summary>
        /// PurchaseProduct sets this to null just before buying a basic or advanced check.
        /// </summary>
        private VehicleCheck vehicleCheck = new VehicleCheck();
        /// <summary>
        /// Backend client used for the VIN attempt count, VIN verification, the availability check
        /// and the salvage-enabled query.
        /// </summary>
        public SimpleService simpleService = new SimpleService();

        private bool _IsVehicleChecked;

        private bool _IsVehicleSalvageChecked;

        private bool _SalvageCheckAvailable;

        private bool _HasPremiumIAP;

        private bool _HasPremiumIAPAndLoggedIn;

        /// <summary>
        /// These hold the bare label, the same text as the prefix constants, until a price is
        /// assigned through the matching property.
        /// </summary>
        private string _BasicCheckPriceString = "Basic Check";
        private string _AdvancedCheckPriceString = "Advanced Check";
        private string _SalvageCheckPriceString = "Salvage Check";
        private const string BASIC_CHECK_PRICE_PREFIX = "Basic Check";
        private const string ADVANCED_CHECK_PRICE_PREFIX = "Advanced Check";
        private const string SALVAGE_CHECK_PRICE_PREFIX = "Salvage Check";
        private string _BasicCheckDiscountedPriceString;
        private string _BasicCheckFullPriceString;
        private string _AdvancedCheckDiscountedPriceString;
        private string _AdvancedCheckFullPriceString;
        private string _SalvageCheckFullPriceString;
        private string _SalvageCheckDiscountedPriceString;
        private VehicleCheckTypeEnum _AdvancedCheckLevel;
        private VehicleCheckTypeEnum _BasicCheckLevel;
        private VehicleCheckTypeEnum _SalvageCheckLevel;
        private string _DetailedVehicleSpecFullPriceString;
        /// <summary>
        /// Created on first use in ViewExampleReport and then reused for later example views.
        /// </summary>
        private ExampleVehicleCheckPage ExampleVehicleCheckPage;
        private readonly AuthService authService;
        private Animation AdvancedCheckButtonAnimation = new Animation();

        public bool IsVehicleChecked
        {
            // The value comes from Vdm rather than _IsVehicleChecked, so assigning the property
            // raises a change notification but does not change what the getter returns. With no
            // Vdm the result is false, and if reading Vdm throws, the exception is logged, the
            // user is offered a support email, and false is returned.
            get
            {
                bool isVehicleChecked = false;
                if(Vdm == null) {
                    return false;
                }
                try {
                    isVehicleChecked = Vdm.IsVehicleChecked;
                } catch (Exception exception2) {
                    AnalyticsManager.HandleException(Constants.EXCEPTION_SUMMARY_IS_VEHICLE_CHECKED_ISSUE, this, exception2);
                    AlertSendEmail("GalveTor", "Sorry, an error occurred\n\nPlease email us if you need support", "Caught Exception", "VehicleCheckPage.IsVehicleChecked()\n\n" + Vdm.VehicleDetails.Registration + "\n\n" + exception2.Message, true);
                }
                return isVehicleChecked;
            }
            set => SetField(ref _IsVehicleChecked, value);
        }

        public bool IsVehicleSalvageChecked
        {
            // Mirrors IsVehicleChecked: it reads Vdm, not the backing field, and returns false
            // when Vdm is null or when reading it throws after the error has been reported.
            get
            {
                bool isVehicleSalvageChecked = false;
                if (Vdm == null){
                    return false;
                }
                try {
                    isVehicleSalvageChecked = Vdm.IsVehicleSalvageChecked;
                } catch (Exception exception2) {
                    AnalyticsManager.HandleException(Constants.EXCEPTION_SUMMARY_IS_VEHICLE_SALVAGE_CHECKED_ISSUE, this, exception2);
                    AlertSendEmail("GalveTor", "Sorry, an error occurred\n\nPlease email us if you need support", "Caught Exception", "VehicleCheckPage.IsVehicleSalvageChecked()\n\n" + Vdm.VehicleDetails.Registration + "\n\n" + exception2.Message, true);
                }
                return isVehicleSalvageChecked;
            }
            set => SetField(ref _IsVehicleSalvageChecked, value);
        }

        public bool SalvageCheckAvailable
        {
            // Both the stored flag and the global Constants.DISPLAY_SALVAGE switch must be true,
            // so turning that constant off hides salvage everywhere, whatever
            // UpdateSalvageCheckAvailability stores.
            get => _SalvageCheckAvailable && Constants.DISPLAY_SALVAGE;
            set => SetField(ref _SalvageCheckAvailable, value);
        }

        public bool HasPremiumIAP
        {
            get => _HasPremiumIAP;
            set => SetField(ref _HasPremiumIAP, value);
        }

        public bool HasPremiumIAPAndLoggedIn
        {
            get => _HasPremiumIAPAndLoggedIn;
            set => SetField(ref _HasPremiumIAPAndLoggedIn, value);
        }

        public string BasicCheckPriceString
        {
            get => _BasicCheckPriceString;
            set => SetField(ref _BasicCheckPriceString, value);
        }

        public string BasicCheckDiscountedPriceString
        {
            get => _BasicCheckDiscountedPriceString;
            set => SetField(ref _BasicCheckDiscountedPriceString, value);
        }

        public string BasicCheckFullPriceString
        {
            get => _BasicCheckFullPriceString;
            set => SetField(ref _BasicCheckFullPriceString, value);
        }

        public string AdvancedCheckDiscountedPriceString
        {
            get => _AdvancedCheckDiscountedPriceString;
            set => SetField(ref _AdvancedCheckDiscountedPriceString, value);
        }

        public string AdvancedCheckFullPriceString
        {
            get => _AdvancedCheckFullPriceString;
            set => SetField(ref _AdvancedCheckFullPriceString, value);
        }

        public string AdvancedCheckPriceString
        {
            get => _AdvancedCheckPriceString;
            set => SetField(ref _AdvancedCheckPriceString, value);
        }

        public string SalvageCheckPriceString
        {
            get => _SalvageCheckPriceString;
            set => SetField(ref _SalvageCheckPriceString, value);
        }

        public string SalvageCheckFullPriceString
        {
            get => _SalvageCheckFullPriceString;
            set => SetField(ref _SalvageCheckFullPriceString, value);
        }

        public string SalvageCheckDiscountedPriceString
        {
            get => _SalvageCheckDiscountedPriceString;
            set => SetField(ref _SalvageCheckDiscountedPriceString, value);
        }

        public VehicleCheckTypeEnum AdvancedCheckLevel
        {
            get => _AdvancedCheckLevel;
            set => SetField(ref _AdvancedCheckLevel, value);
        }

        public VehicleCheckTypeEnum BasicCheckLevel
        {
            get => _BasicCheckLevel;
            set => SetField(ref _BasicCheckLevel, value);
        }

        public VehicleCheckTypeEnum SalvageCheckLevel
        {
            get => _SalvageCheckLevel;
            set => SetField(ref _SalvageCheckLevel, value);
        }

        public string DetailedVehicleSpecFullPriceString
        {
            get => _DetailedVehicleSpecFullPriceString;
            set => SetField(ref _DetailedVehicleSpecFullPriceString, value);
        }

        public VehicleCheckPage(AuthService authService)
        {
            // The Title is set here only on Android; other platforms keep whatever title the
            // page's markup provides.
            this.authService = authService;
            if (Device.RuntimePlatform.Equals("Android")) {
                Title = "Vehicle Details";
            }
            instances++;
            currentInstanceCounter = instances;
            // InitializeComponent builds the named controls, such as the purchase and support
            // buttons, that later handlers compare sender against.
            InitializeComponent();
            AnimateAdvancedCheckButton();
            // Each subscription is registered with this page as the subscriber, and the handlers
            // assume Vdm is set by the time events arrive.
            hub.Subscribe<ViewVehicleDetailsEvent>(this, HandleViewVehicleDetailsEvent);
            hub.Subscribe<ToggleVehicleInGarageEvent>(this, HandleToggleVehicleInGarageEvent);
            hub.Subscribe<IapConsumableEvent>(this, HandleIapConsumableEvent);
            hub.Subscribe<AuthResponse>(this, HandleAuthResponse);
            hub.Subscribe<IapPremiumPurchaseChangeEvent>(this, IapPremiumPurchaseChangeEvent);
            // Setting the page as its own BindingContext lets the markup bind to the price, level
            // and availability properties declared above.
            BindingContext = this;
        }
 
        /// <summary>
        /// Records an analytics tap, shows a toast saying the registration was copied, then opens
        /// the temp cover address with the registration appended.
        /// </summary>
        private async void GetTempInsuranceQuote(object sender, EventArgs e)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            dictionary.Add("What", "Tap on Get Temp Cover");
            AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_VEHICLE_CHECK_ACTION, dictionary);

            hub.Publish(
                new ProgressEvent(
                    ProgressEvent.ProgressEventEnum.displayToast, Vdm.VehicleDetails.Registration + " copied to clipboard", -1));
            await Utility.ViewURL(Constants.TEMPCOVER + Vdm.VehicleDetails.Registration, true);
        }

        /// <summary>
        /// The sender decides the email body: the vehicle check button reports the latest check's
        /// type and server date, and the salvage button reports the salvage results' VRM and check
        /// date. Both put the date in the report address as year-month-day, a T, then time down to
        /// milliseconds.
        /// </summary>
        private void VehicleCheckSupport(object sender, EventArgs e)
        {
            if (sender.Equals(VehicleCheckSupportButton))
            {
                var latestCheck = Vdm?.LatestCheck;
                string smartReportType = latestCheck?.GetVehicleCheckTypeFromFlags();
                SendEmail("Vehicle Check Support - Query", "GalveTor Report Type: " + smartReportType +
                                                    "\nVehicle Make: " + Vdm.VehicleDetails.Make +
                                                    "\nVehicle Reg: " + Vdm.VehicleDetails.Registration +
                                                    "\nVehicle Smart Report URL: " + Constants.VS_VEHICLE_CHECK +
                                                    Vdm.LatestCheck.DetailedInfo.BasicInformation.Vrm + "&date=" +
                                                    Vdm.LatestCheck.ServerDate.ToString("yyyy-MM-ddTHH:mm:ss.fff"));
            }

            if (sender.Equals(SalvageCheckSupportButton))
            {
                SendEmail("Vehicle Check Support - Query", "GalveTor Report Type: Salvage"+
                                                    "\nVehicle Make: " + Vdm.VehicleDetails.Make +
                                                    "\nVehicle Reg: " + Vdm.VehicleDetails.Registration +
                                                    "\nVehicle Smart Report URL: " + Constants.VS_VEHICLE_CHECK +
                                                    Vdm.VdmSalvageResults.Vrm + "&date=" +
                                                    Vdm.VdmSalvageResults.DateOfCheck.ToString("yyyy-MM-ddTHH:mm:ss.fff"));
            }
        }

        /// <summary>
        /// The button's CommandParameter picks the report. If it is neither of the two known
        /// values, the share request goes out with empty title, text and address.
        /// </summary>
        private void ShareVehicleReport(object sender, EventArgs e)
        {
            string textstr = "";
            string titlestr = "";
            string urlstr ="";

            if (((Button) sender).CommandParameter.Equals("ShareVehicleCheck")){
                // Titles and text say Basic when LatestCheck.IsBasicCheck is true and Advanced
                // otherwise, and the make and model are upper-cased for the shared message.
                titlestr = Vdm.LatestCheck.IsBasicCheck ? "GalveTor Basic Check\n" : "GalveTor Advanced Check\n";
                textstr = (Vdm.LatestCheck.IsBasicCheck ? "GalveTor Basic Check for " : "GalveTor Advanced Check for ")+Vdm.LatestCheck.DetailedInfo.BasicInformation.Make.ToUpper() + " " + Vdm.LatestCheck.DetailedInfo.BasicInformation.Model.ToUpper() + " VRM: " + Vdm.LatestCheck.DetailedInfo.BasicInformation.Vrm + "\n";
                urlstr = Constants.VS_VEHICLE_CHECK + Vdm.LatestCheck.DetailedInfo.BasicInformation.Vrm + "&date=" + Vdm.LatestCheck.ServerDate.ToString("yyyy-MM-ddTHH:mm:ss.fff") + Constants.VS_REPORT_SHARE;
            }

            if (((Button) sender).CommandParameter.Equals("ShareSalvageCheck"))
            {
                titlestr = "GalveTor Salvage Check\n";
                textstr = "GalveTor Salvage Check for " + Vdm.VehicleDetails.Make.ToUpper() + " "+Vdm.VehicleDetails.Model.ToUpper() + " VRM: " + Vdm.VdmSalvageResults.Vrm + "\n";
                urlstr = Constants.VS_VEHICLE_CHECK + Vdm.VdmSalvageResults.Vrm + "&date=" + Vdm.VdmSalvageResults.DateOfCheck.ToString("yyyy-MM-ddTHH:mm:ss.fff") + Constants.VS_REPORT_SHARE;
            }

            ShareTextRequest shareTextRequest = new ShareTextRequest
            {
                Uri = urlstr,
                Text = textstr,
                Title = titlestr,
                Subject = null
            };

            // The share is not awaited, so the analytics event below is recorded at once, whether
            // or not the user completes the share.
            Share.RequestAsync(shareTextRequest);

            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            dictionary.Add("What", "Share Report");
            AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_VEHICLE_CHECK_ACTION, dictionary);

        }

        private async void ViewSalvageCheckImages(object sender, EventArgs e)
        {
            // The button's CommandParameter must hold the image address as a string, or the cast
            // throws.
            await Utility.ViewURL((string) ((Button) sender).CommandParameter, false);
        }

        /// <summary>
        /// Blocks overlapping VIN verifications; each exit path of VerifyVIN after it is set turns
        /// it back to false.
        /// </summary>
        private bool verifyingBusy = false;

        private async void VerifyVIN(object sender, EventArgs e)
        {
            // The Advanced Check test runs before the busy guard, so repeated taps on a
            // non-advanced check each show this popup.
            if (!Vdm.LatestCheck.IsAdvancedCheck)
            {
                await DisplayAlertPopup("VIN Verification", "You can only verify the vehicle VIN with an Advanced Check.", "OK");
                return;
            }

            if (verifyingBusy)
            {
                return;
            }
            verifyingBusy = true;

            // First asks the server how many verification attempts remain before any VIN is sent.
            var vinCheckResponse = await simpleService.GetVinCheckCount(Vdm);
            if (!vinCheckResponse.Success)
            {
                await DisplayAlertPopup("VIN Verification", vinCheckResponse.ServiceMessage, "OK");
                verifyingBusy = false;
                return;
            }

            // When zero or fewer attempts remain, the entered VIN is cleared and the user is
            // pointed to email support instead of trying.
            if (vinCheckResponse.RemainingAttempts <= 0)
            {
                VINText.Text = string.Empty;
                AlertSendEmail("VIN Verification",  "The maximum number of VIN verification attempts has been reached.\n\nPlease contact us.",
                    "VIN Verification", "VIN verification max attempts reached for: " + Vdm.VehicleDetails.Registration + "\n\n", true);
                verifyingBusy = false;
                return;
            }

            bool continueVerifyProcess;

            // Confirmation appears only when fewer than five attempts remain. With 3 left the
            // prompt reads "3 remaining attemps", with 1 it reads "1 remaining attempt", and with
            // 5 or more the VIN is sent without asking.
            if (vinCheckResponse.RemainingAttempts < 5)
            {
                var attmepts = vinCheckResponse.RemainingAttempts > 1 ? "attemps" : "attempt";
                continueVerifyProcess = await DisplayAlertPopup("VIN Verification", $"Please review the VIN to ensure it is correct:\n\n{VINText.Text}\n\nYou have {vinCheckResponse.RemainingAttempts} remaining " + attmepts + " to verify the vehicle VIN.", "Verify VIN", "Cancel", "#FF2E00");
            }
            else
            {
                continueVerifyProcess = true;
            }
            
            if (!continueVerifyProcess)
            {
                verifyingBusy = false;
                return;
            }

            Logger.Log(this, "Verify VIN clicked VIN:" + VINText.Text);
            // Sends the typed VIN for comparison with the vehicle's record. A failed call shows
            // the server message and leaves the attempt count to the server.
            var vinVerificationResponse = await simpleService.GetVinCheckVerification(Vdm, VINText.Text);
            if (!vinVerificationResponse.Success)
            {
                await DisplayAlertPopup("VIN Verification", vinVerificationResponse.ServiceMessage, "OK");
                verifyingBusy = false;
                return;
            }

            if (vinVerificationResponse.VinVerified)
            {
                VINText.Text = string.Empty;
                // A match is recorded on the local LatestCheck, and the field is cleared so the
                // same VIN is not resubmitted.
                Vdm.LatestCheck.VinVerified = true;
                await DisplayAlertPopup("VIN Verification", "The VIN matches the vehicle registration", "OK");
                verifyingBusy = false;
                return;
            }

            // A mismatch with attempts left only asks the user to retry. With none left, control
            // falls through to clearing the field and offering support email.
            if (vinVerificationResponse.RemainingAttempts > 0)
            {
                await DisplayAlertPopup("VIN Verification", "The VIN does not match the vehicle registration.\n\nPlease check the VIN is correct and try again.", "OK");
                verifyingBusy = false;
                return;
            }

            VINText.Text = string.Empty;
            AlertSendEmail("VIN Verification", "The VIN does not match the vehicle registration and the maximum number of VIN verification attempts has been reached.\n\nPlease contact us.", "VIN Verification", "VIN verification max attempts reached for: " + Vdm.VehicleDetails.Registration + "\n\n", true);
            verifyingBusy = false;
        }

        private async void PurchaseCheck(object sender, EventArgs e)
        {
            // When PreventStart returns true, nothing is bought and the tap is logged as a
            // no-network purchase attempt at the end of the method.
            if (!await PreventStart())
            {
                // The button's CommandParameter must hold a VehicleCheckTypeEnum, since the cast
                // throws for anything else.
                var vehicleCheckToPurchase = (VehicleCheckTypeEnum) ((Button) sender).CommandParameter;
                if (Vdm.IsVehicleChecked)
                {
                    // Re-check warnings are matched to the button: basic and advanced buttons warn
                    // when a vehicle check exists, and the salvage button warns only when a
                    // salvage check exists. Cancelling either one ends the method without buying.
                    if (sender.Equals(AdvancedPurchaseButton) ||
                        (sender.Equals(BasicPurchaseButton)))
                    {
                        var choice = await DisplayAlertPopup("Check Vehicle Again?",
                            "This vehicle has already been checked\n" +
                            "\n" +
                            "Are you sure you want to check again?\n" +
                            "\n" +
                            "All vehicle check results will be overwritten", "OK", "Cancel");
                        if (!choice)
                        {
                            return;
                        }

                        Dictionary<string, string> dictionary2 = new Dictionary<string, string>();
                        dictionary2.Add("What", "Purchase - Checking again");
                        AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_VEHICLE_CHECK_ACTION, dictionary2);
                    }
                }

                if (Vdm.IsVehicleSalvageChecked)
                {
                    if (sender.Equals(SalvagePurchaseButton))
                    {
                        var choice = await DisplayAlertPopup("Check Vehicle Again?",
                            "This vehicle has already been checked\n" +
                            "\n" +
                            "Are you sure you want to check again?\n" +
                            "\n" +
                            "All salvage check results will be overwritten", "OK", "Cancel");
                        if (!choice)
                        {
                            return;
                        }

                        Dictionary<string, string> dictionary2 = new Dictionary<string, string>();
                        dictionary2.Add("What", "Purchase - Checking again");
                        AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_VEHICLE_CHECK_ACTION, dictionary2);
                    }
                }

                // The terms popup has a single button, and the purchase goes ahead only when
                // DisplayAlertPopup returns true for it.
                var choice0 = await DisplayAlertPopup("Purchase Vehicle Check?", "By purchasing, you agree to the Terms of Service." +
                                                                            "\n\nThis digital product will be available instantly and non-returnable as per The Consumer Contracts Regulations 2013." + "\n\nYour refund rights for faulty or misdescribed goods remain unaffected.", "OK");
                if (choice0)
                {
                    Dictionary<string, string> dictionary = new Dictionary<string, string>();
                    dictionary.Add("What", "Purchase " + vehicleCheckToPurchase);
                    AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_VEHICLE_CHECK_ACTION, dictionary);
                    await PurchaseProduct(vehicleCheckToPurchase);
                }
                return;
            }

            Dictionary<string, string> dictionary3 = new Dictionary<string, string>();
            dictionary3.Add("What", "Purchase - No Network");
            AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_VEHICLE_CHECK_ACTION, dictionary3);
        }

        private async Task PurchaseProduct(VehicleCheckTypeEnum vehicleCheckTypeEnum)
        {
            // The purchase manager is resolved through the Ninject kernel's object factory on each
            // call, and the store platform string it returns is sent with the availability query.
            PurchaseManager purchaseManager = await NinjectKernel.Instance.kernel.Get<IObjectFactory>().GetPurchaseManager();
            var platform = await purchaseManager.GetAppStorePlatformAsString(false);

            // Salvage types skip the registration availability query and instead need the server
            // to report salvage checks as enabled. If disabled, isSalvageCheck becomes false, none
            // of the basic or advanced types below match, and the method ends after the alert
            // raised inside IsSalvageCheckEnabled.
            var isSalvageCheck = vehicleCheckTypeEnum.Equals(VehicleCheckTypeEnum.SALVAGE) || vehicleCheckTypeEnum.Equals(VehicleCheckTypeEnum.SALVAGE_DISCOUNTED);
            if (isSalvageCheck)  // only check salvage check availability
            {
                isSalvageCheck = await IsSalvageCheckEnabled();
            }
            
            if (isSalvageCheck)
            {
                await purchaseManager.PurchaseConsumableVehicleCheck(vehicleCheckTypeEnum, Vdm.VehicleDetails.Registration);
                return;
            }

            if (vehicleCheckTypeEnum.Equals(VehicleCheckTypeEnum.BASIC) || vehicleCheckTypeEnum.Equals(VehicleCheckTypeEnum.BASIC_DISCOUNTED)  || vehicleCheckTypeEnum.Equals(VehicleCheckTypeEnum.ADVANCED) || vehicleCheckTypeEnum.Equals(VehicleCheckTypeEnum.ADVANCED_DISCOUNTED))
            {
                // A spinner is shown while the server is asked whether data exists for this
                // registration. The not-available and failure branches dismiss it here, but the
                // available branch leaves it to the purchase flow.
                hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displaySpinner, "Contacting GalveTor..."));
                var checkAvailabilityResult = await simpleService.GetAvailabilityCheck(Vdm.VehicleDetails.Registration, platform);
                if (checkAvailabilityResult.Success) {
                    if (checkAvailabilityResult.IsAvailable)
                    {
                        // Avoid cache of previously checked vehicles
                        vehicleCheck = null;
                        await purchaseManager.PurchaseConsumableVehicleCheck(vehicleCheckTypeEnum,
                            Vdm.VehicleDetails.Registration);
                    }
                    else // not available
                    {
                        hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner, ""));
                        AlertSendEmail("Check Not Available","There is limited data available for this registration.\n\n" +
                                         "Before we provide a report we run a query to confirm if the data for a full vehicle check is available.\n\n" +
                                         "If the vehicle had a recent plate change then it can take 24 - 72hrs for this to propagate through from the DVLA.\n\n"+"Please email us if you require support.", 
                            "Vehicle Check Support - Check Not Available", "Vehicle Reg: " + Vdm.VehicleDetails.Registration, false);
                    }
                }
                else // not success, which means severe error
                {
                    // A failed check with no server message gets a default network text, so both
                    // the alert and the support email body have something to show.
                    if (checkAvailabilityResult.ServiceMessage == null) checkAvailabilityResult.ServiceMessage =
                        "Unable to proceed with purchase due to a network issue (vehicleCheckAvailabilityResult)"+"\n\n" + "Please contact us.";
                    hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner, ""));
                    AlertSendEmail("GalveTor", checkAvailabilityResult.ServiceMessage,
                        "Vehicle Check Support", "Vehicle Reg: " + Vdm.VehicleDetails.Registration + "\n\nServer Message: " + checkAvailabilityResult.ServiceMessage, true);
                }
            }
           
        }

        private async Task<bool> IsSalvageCheckEnabled()
        {
            var BaseServerResponse = await simpleService.IsSalvageCheckEnabled();
            // Comparing true with the nullable Success gives false both when the response is
            // missing and when Success is false or null.
            if (true.Equals(BaseServerResponse?.Success))
            {
                return true;
            }

            // A missing ServiceMessage falls back to "Unspecified error", and the same text goes
            // into both the alert and the support email body.
            string messageText = BaseServerResponse.ServiceMessage ?? "Unspecified error";
            AlertSendEmail("GalveTor Server", messageText, "Vehicle Check Support", "Vehicle Reg: " + Vdm.VehicleDetails.Registration + "\n\nServer Message: " + messageText, false);
            return false;
        }

        private void HandleAuthResponse(AuthResponse authResponse)
        {
            // Any non-null auth response, success or not, triggers a refresh of the premium and
            // logged-in flags.
            if (authResponse != null)
            {
                UpdatePremiumAndLoggedIn();
            }
        }

        private void IapPremiumPurchaseChangeEvent(IapPremiumPurchaseChangeEvent iapPremiumPurchaseChangeEvent)
        {
            UpdatePremiumAndLoggedIn();
        }

        public void HandleIapConsumableEvent(IapConsumableEvent evt)
        {
            // The SKU is converted once per comparison and must map to one of the six basic,
            // advanced or salvage types. Other consumables are ignored.
            if (VehicleCheckTypeEnum.BASIC.Equals(evt.Sku.ConvertAppStoreSkuToVehicleCheckTypeEnum()) ||
                VehicleCheckTypeEnum.BASIC_DISCOUNTED.Equals(evt.Sku.ConvertAppStoreSkuToVehicleCheckTypeEnum()) ||
                VehicleCheckTypeEnum.ADVANCED.Equals(evt.Sku.ConvertAppStoreSkuToVehicleCheckTypeEnum()) ||
                VehicleCheckTypeEnum.ADVANCED_DISCOUNTED.Equals(evt.Sku.ConvertAppStoreSkuToVehicleCheckTypeEnum()) ||
                VehicleCheckTypeEnum.SALVAGE.Equals(evt.Sku.ConvertAppStoreSkuToVehicleCheckTypeEnum()) ||
                VehicleCheckTypeEnum.SALVAGE_DISCOUNTED.Equals(evt.Sku.ConvertAppStoreSkuToVehicleCheckTypeEnum()))
            {
                // Purchases for other registrations are ignored, using a case-sensitive string
                // comparison, so only the page showing that vehicle reacts.
                if (evt.Registration.Equals(Vdm.VehicleDetails.Registration))
                {
                    VehicleCheckReceived(evt.IsSalvageVehicleCheck);
                }
            }
        }

        public void VehicleCheckReceived(bool isSalvageCheck=false)
        {
            // The work is queued onto the main thread so the alert and the page refresh in
            // CheckVehicle touch UI from the UI thread.
            Device.BeginInvokeOnMainThread(
                () =>
                {
                    // The conditional binds more loosely than ||, so a salvage check fails only
                    // when VdmSalvageResults is null, while a vehicle check fails when LatestCheck
                    // is null or did not pass. CheckVehicle still runs after the alert.
                    if (isSalvageCheck ? Vdm.VdmSalvageResults == null : Vdm.LatestCheck == null || !Vdm.LatestCheck.CheckPassed) {
                        AlertSendEmail(
                            "Sorry, an error occurred",
                            "The check for " + Vdm?.VehicleDetails.Registration +
                            " has failed because we were unable to find any information about this vehicle." +
                            "\n\nDo you need support?", "No info for check", "Vehicle: "+Vdm?.VehicleDetails.Registration, false);
                    }
                    CheckVehicle(isSalvageCheck);
                }
            );
        }

        private void UpdateSalvageCheckAvailability()
        {
            if(IsVehicleChecked)
            {
                // Salvage is offered only when a latest check exists, salvage has not been done
                // yet, and that check flags salvage as available. The SalvageCheckAvailable getter
                // then also applies the global display switch.
                SalvageCheckAvailable = Vdm?.LatestCheck != null && !Vdm.IsVehicleSalvageChecked && (Vdm.LatestCheck.IsSalvageCheckAvailable);
            }
            else
            {
                SalvageCheckAvailable = false;
            }
        }

        private async void ViewExampleReport(object sender, EventArgs e)
        {
            // The example page is created once and kept, so later taps reuse it with a new check
            // type.
            if (ExampleVehicleCheckPage == null)
            {
                ExampleVehicleCheckPage = new ExampleVehicleCheckPage();
            }

            // Utility.DisplayPage is given a callback that sets the check type from the button's
            // CommandParameter before pushing, so the pushed page always shows the tapped type.
            await Utility.DisplayPage(this, typeof(ExampleVehicleCheckPage), "ExampleCheckPage", async () =>
            {
                ExampleVehicleCheckPage.SetCheckType((VehicleCheckTypeEnum) ((Button) sender).CommandParameter);
                await Navigation.PushAsync(ExampleVehicleCheckPage);
            });
        }

        private async void RestorePurchase(object sender, EventArgs e)
        {
            // Confirmation is asked only when a vehicle or salvage check already exists, because
            // restoring overwrites those results. With neither present, the restore starts at
            // once.
            if (Vdm.IsVehicleChecked || Vdm.IsVehicleSalvageChecked)
            {
                var choice = await DisplayAlertPopup("Restore Vehicle Check?",
                    "This vehicle has already been checked.\n" +
                    "\n" +
                    "Are you sure you want to restore a purchase for this vehicle?\n" +
                    "\n" +
                    "All vehicle check results will be overwritten.", "OK", "Cancel");
                if (!choice)
                {
                    return;
                }
            }

            // The page passes itself along with Vdm, so the restore service can call back into
            // this page.
            RestorePurchaseService.RestoreConsumablePurchase(Vdm, this);
        }
    }
}
