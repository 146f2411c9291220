/*
 * Builds the Confused.com Quick Quote page for one vehicle: it fills the age, mileage and
 * no-claims pickers, restores earlier answers from local storage or from the vehicle's insurance
 * data, and reads the cover flags shown beside a quote straight from that data. The quote button
 * checks the email, asks whether to go ahead, then runs GetConfusedQuote on a worker thread.
 * GetConfusedQuote either leaves delivery to a push notification or polls the service on a
 * stopwatch schedule, and hands any result back to the main thread. Incoming ConfusedPushEvent
 * messages and a stored pending push both lead to RetrieveQuoteIfPushPending. Every failure path
 * re-enables the quote buttons.
 */
using Newtonsoft.Json;
using NodaTime;
using Syncfusion.ListView.XForms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using GalveTor.Controls;
using GalveTor.CustomRenderers;
using GalveTor.Models;
using GalveTor.Models.Entities;
using GalveTor.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.StyleSheets;
using Xamarin.Forms.Xaml;

namespace GalveTor
{
    public partial class InsuranceQuotePage : BaseContentPage
    {
        #region Bindable Lists
        /// <summary>
        /// Ages offered in the age picker; InitialiseData fills it with 17 to 99.
        /// </summary>
        private List<int> _AgeList = null;
        public List<int> AgeList
        {
            get { return _AgeList; }
            set
            {
                SetField(ref _AgeList, value);
            }
        }
        private string _Email = "";
        public string Email
        {
            get { return _Email; }
            set
            {
                SetFieldIgnoreEquals(ref _Email, ValidateEmail(value));
            }
        }

        private string _Location = "";
        public string Location
        {
            get { return _Location; }
            set
            {
                SetFieldIgnoreEquals(ref _Location, ValidateLocation(value));
            }
        }

        /// <summary>
        /// Picker indexes start at -1 and fall back to -1 when nothing is stored or a value is not
        /// found in its list.
        /// </summary>
        private int _AgeSelectedIndex = -1;
        public int AgeSelectedIndex
        {
            get
            {
                return _AgeSelectedIndex;
            }
            set
            {
                SetField(ref _AgeSelectedIndex, value);
            }
        }

        private List<string> _MileageList = null;
        public List<string> MileageList
        {
            get { return _MileageList; }
            set
            {
                SetField(ref _MileageList, value);
            }
        }

        private int _MileageSelectedIndex = -1;
        public int MileageSelectedIndex
        {
            get
            {
                return _MileageSelectedIndex;
            }
            set
            {
                SetField(ref _MileageSelectedIndex, value);
            }
        }

        private List<string> _YearsNCBList = null;
        public List<string> YearsNCBList
        {
            get { return _YearsNCBList; }
            set
            {
                SetField(ref _YearsNCBList, value);
            }
        }

        private int _YearsNCBSelectedIndex = -1;
        public int YearsNCBSelectedIndex
        {
            get
            {
                return _YearsNCBSelectedIndex;
            }
            set
            {
                SetField(ref _YearsNCBSelectedIndex, value);
            }
        }

        private bool _NCBProtected = false;
        public bool NCBProtected
        {
            get
            {
                return _NCBProtected;
            }
            set
            {
                SetField(ref _NCBProtected, value);
            }
        }

        private bool _IsConfusedApiV2 = false;
        public bool IsConfusedApiV2
        {
            get
            {
                // Read from the vehicle's insurance data on every get, so the value follows
                // VendorVersion rather than whatever the setter stored.
                return Vdm.PVD.InsuranceData.VendorVersion.Equals(2);
            }
            set
            {
                SetField(ref _IsConfusedApiV2, value);
            }
        }

        private string _DefaqtoImage = "";
        public string DefaqtoImage
        {
            get
            {
                // Builds the rating image file name from the rating number, so a DefactoRating of
                // 4 gives "defaqto4.png".
                return "defaqto" + this.Vdm.PVD.InsuranceData.DefactoRating + ".png";
            }
            set
            {
                SetField(ref _DefaqtoImage, value);
            }
        }

        private bool _DisplayDefaqtoImage = false;
        public bool DisplayDefaqtoImage
        {
            get
            {
                // A rating of zero or less hides the image.
                return this.Vdm.PVD.InsuranceData.DefactoRating > 0;
            }
            set
            {
                SetField(ref _DisplayDefaqtoImage, value);
            }
        }

        private bool _DisplayLegalCoverPrice = false;
        public bool DisplayLegalCoverPrice
        {
            get
            {
                // Each cover item has a Display...Price and an ...Included pair. With
                // VendorVersion 1 both are false; otherwise exactly one is true, chosen by a
                // case-insensitive match of the cover text to "included". For example LegalCover
                // "Included" sets LegalCoverIncluded and hides the legal cover price.
                return
                    !Vdm.PVD.InsuranceData.VendorVersion.Equals(1) &&
                    !Vdm.PVD.InsuranceData.LegalCover.ToLower().Equals("included");
            }
            set
            {
                SetField(ref _DisplayLegalCoverPrice, value);
            }
        }

        private bool _LegalCoverIncluded = false;
        public bool LegalCoverIncluded
        {
            get
            {
                return
                    !Vdm.PVD.InsuranceData.VendorVersion.Equals(1) &&
                    Vdm.PVD.InsuranceData.LegalCover.ToLower().Equals("included");
            }
            set
            {
                SetField(ref _LegalCoverIncluded, value);
            }
        }

        private bool _DisplayWindscreenCoverPrice = false;
        public bool DisplayWindscreenCoverPrice
        {
            get
            {
                return
                    !Vdm.PVD.InsuranceData.VendorVersion.Equals(1) &&
                    !Vdm.PVD.InsuranceData.WindscreenCover.ToLower().Equals("included");
            }
            set
            {
                SetField(ref _DisplayWindscreenCoverPrice, value);
            }
        }

        private bool _WindscreenCoverIncluded = false;
        public bool WindscreenCoverIncluded
        {
            get
            {
                return
                    !Vdm.PVD.InsuranceData.VendorVersion.Equals(1) &&
                    Vdm.PVD.InsuranceData.WindscreenCover.ToLower().Equals("included");
            }
            set
            {
                SetField(ref _WindscreenCoverIncluded, value);
            }
        }

        private bool _DisplayBreakdownCoverPrice = false;
        public bool DisplayBreakdownCoverPrice
        {
            get
            {
                return
                    !Vdm.PVD.InsuranceData.VendorVersion.Equals(1) &&
                    !Vdm.PVD.InsuranceData.BreakdownCover.ToLower().Equals("included");
            }
            set
            {
                SetField(ref _DisplayBreakdownCoverPrice, value);
            }
        }

        private bool _BreakdownCoverIncluded = false;
        public bool BreakdownCoverIncluded
        {
            get
            {
                return
                    !Vdm.PVD.InsuranceData.VendorVersion.Equals(1) &&
                    Vdm.PVD.InsuranceData.BreakdownCover.ToLower().Equals("included");
            }
            set
            {
                SetField(ref _BreakdownCoverIncluded, value);
            }
        }

        private bool _DisplayCourtesyCarPrice = false;
        public bool DisplayCourtesyCarPrice
        {
            get
            {
                return
                    !Vdm.PVD.InsuranceData.VendorVersion.Equals(1) &&
                    !Vdm.PVD.InsuranceData.CourtesyCover.ToLower().Equals("included");
            }
            set
            {
                SetField(ref _DisplayCourtesyCarPrice, value);
            }
        }

        private bool _CourtesyCarIncluded = false;
        public bool CourtesyCarIncluded
        {
            get
            {
                return
                    !Vdm.PVD.InsuranceData.VendorVersion.Equals(1) &&
                    Vdm.PVD.InsuranceData.CourtesyCover.ToLower().Equals("included");
            }
            set
            {
                SetField(ref _CourtesyCarIncluded, value);
            }
        }

        private bool _DisplayMonthly = false;
        public bool DisplayMonthly
        {
            get
            {
                // Monthly figures are shown only when the data carries a TotalRepayable value.
                return
                    Vdm.PVD.InsuranceData.TotalRepayable != null;
            }
            set
            {
                SetField(ref _DisplayMonthly, value);
            }
        }

        #endregion

        #region Privates

        /// <summary>
        /// Created per page and used for the startup settings and every Quick Quote request.
        /// </summary>
        private SimpleService SimpleService;
        private ILocalStorageService StorageService = null;
        /// <summary>
        /// Set when the page disappears, so OnAppearing resubscribes only after an unsubscribe and
        /// never doubles the constructor's subscriptions.
        /// </summary>
        private bool subscriptionsPaused = false;

        #endregion


        public InsuranceQuotePage(VelmeVikModel _vdm, ILocalStorageService _storageService)
        {

            // Only Android gets the title set here.
            if (Device.RuntimePlatform.Equals(Device.Android))
            {
                Title = "Vehicle Details";
            }

            Vdm = _vdm;
            this.StorageService = _storageService;

            SimpleService = new SimpleService();

            // Both hub subscriptions stay live until OnDisappearing removes them.
            hub.Subscribe<ToggleVehicleInGarageEvent>(this, HandleToggleVehicleInGarageEvent);

            hub.Subscribe<ConfusedPushEvent>(this, HandleConfusedPushEvent);

            // Must run before InitialiseData, which sets colours on the confidence frames and
            // labels that the XAML creates.
            this.InitializeComponent();

            InitialiseData();

            // Set after the lists and selections are filled, so bindings read the restored values
            // when they attach.
            this.BindingContext = this;

            // Starts fetching a quote already announced by push for this registration; the
            // constructor does not wait for it.
            RetrieveQuoteIfPushPending(Vdm?.VehicleDetails?.Registration);
        }

        private void HandleConfusedPushEvent(ConfusedPushEvent obj)
        {
            // The hub may deliver on any thread, so the handling moves to the main thread before
            // any alert is shown.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                // A push for this page's vehicle fetches the quote; a push for another
                // registration only shows its title and message.
                if (Vdm.VehicleDetails.Registration.Equals(obj.Reg))
                {
                    await RetrieveQuoteIfPushPending(obj.Reg);
                }
                else
                {
                    await DisplayAlertPopup(obj.Title, obj.Message, "OK", null, null);
                }
            });
        }

        private async Task RetrieveQuoteIfPushPending(string reg)
        {
            // The stored push event supplies the id the service needs; with no stored event or no
            // id nothing happens.
            string id = PushManager.GetConfusedPushEvent(StorageService, reg)?.Id;

            if (id != null)
            {
                ConfusedResponse result = await SimpleService.RetrieveConfusedQuickQuote(reg, id);

                if (result.Success)
                {
                    await HandleConfusedResponse(result);

                    // The stored event is removed only after a successful fetch has been handled,
                    // so a failed fetch leaves it in place for the next attempt.
                    PushManager.RemoveConfusedPushEvent(StorageService, reg);
                }
                else
                {
                    AlertSendEmail(
                        "GalveTor",
                        "Sorry, an error occurred retrieving your Quick Quote, please try again.\n\nPlease email us if you need support",
                        "Quick Quote Service",
                        $"Unable to retrieve Quick Quote for {reg}\n\nVehicle Smart Log Data:\n\n",
                        true);
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (subscriptionsPaused)
            {
                hub.Subscribe<ToggleVehicleInGarageEvent>(this, HandleToggleVehicleInGarageEvent);
                hub.Subscribe<ConfusedPushEvent>(this, HandleConfusedPushEvent);
                subscriptionsPaused = false;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            hub.Unsubscribe<ToggleVehicleInGarageEvent>(this);
            hub.Unsubscribe<ConfusedPushEvent>(this);
            subscriptionsPaused = true;
        }

        #region List helpers

        /// <summary>
        /// Builds the picker lists, then restores earlier answers from one of three sources
        /// depending on the kind of quote held in the insurance data.
        /// </summary>
        private void InitialiseData()
        {
            AgeList = new List<int>();
            YearsNCBList = new List<string>();
            MileageList = new List<string>();

            // One pass fills two lists: ages 17 to 99 (83 entries) and no-claims years "0" to "20"
            // (21 entries), followed by "20+".
            for (int i = 0; i < 100; i++)
            {
                if (i >= 17) AgeList.Add(i);
                if (i < 21) YearsNCBList.Add(i.ToString());
            }
            YearsNCBList.Add("20+");

            // Mileage runs "1000" to "50000" in steps of 1000 (50 entries, indexes 0 to 49), then
            // "50000+" at index 50.
            for (int t = 1000; t < 51000; t += 1000)
            {
                MileageList.Add(t.ToString());
            }
            MileageList.Add("50000+");

            // cache entries from persistent store mapped to previous choices
            if (Vdm.PVD.InsuranceData.ConfusedIsMemberQuote)
            {
                // Member Confused
                Email = Vdm.PVD.InsuranceData.ConfusedEmailAddress;
                // Member quotes take the email from the insurance data but restore the picker
                // indexes as raw positions saved under the "confused-" keys.
                AgeSelectedIndex = StorageService.getValueAsInt("confused-age", -1);
                MileageSelectedIndex = StorageService.getValueAsInt("confused-mileage", -1);
                YearsNCBSelectedIndex = StorageService.getValueAsInt("confused-ncb", -1);
                Location = StorageService.getValueAsString("confused-location", "");
                // The flag is applied only when storage returns a value.
                bool? protect = StorageService.getValueAsBoolean("confused-ncbprotected", false);
                if (protect.HasValue)
                {
                    NCBProtected = protect.Value;
                }
            }
            else if (Vdm.PVD.InsuranceData.ConfusedIsGuestQuote)
            {
                // Guest Confused
                Email = StorageService.getValueAsString("confused-email", "");
                // Guest quotes map stored values back to positions; an age outside 17 to 99 gives
                // -1.
                AgeSelectedIndex = AgeList.IndexOf(Vdm.PVD.InsuranceData.ConfusedAge);

                // needed this hack to handle the mileage "50000+" mapping ...
                if (Vdm.PVD.InsuranceData.ConfusedMileage == 50000)
                {
                    // A stored mileage of 50000 selects "50000+" at index 50 instead of "50000" at
                    // index 49.
                    MileageSelectedIndex = MileageList.Count - 1;
                }
                else
                {
                    MileageSelectedIndex = MileageList.IndexOf(Vdm.PVD.InsuranceData.ConfusedMileage.ToString());
                }
                // The NCB number is matched as text, so 5 selects "5" at index 5, while any value
                // above 20 gives -1 because "20+" never matches.
                YearsNCBSelectedIndex = YearsNCBList.IndexOf(Vdm.PVD.InsuranceData.ConfusedNCB.ToString());
                NCBProtected = Vdm.PVD.InsuranceData.ConfusedNCBProtected;
                Location = Vdm.PVD.InsuranceData.ConfusedLocation;
                // Highlights a single confidence band: 1 or 2 Low in red, 3 Medium in amber, 4 or
                // 5 High in green, with the other two bands white with grey text. Any other level
                // leaves the frames as they are.
                switch (Vdm.PVD.InsuranceData.ConfidenceLevel)
                {
                    case 1:
                    case 2:
                        this.ConfidenceLowFrame.BackgroundColor = (Color)Application.Current.Resources["StatusRed"];
                        this.ConfidenceLowText.TextColor = Color.White;

                        this.ConfidenceMediumFrame.BackgroundColor = Color.White;
                        this.ConfidenceMediumText.TextColor = Color.Gray;

                        this.ConfidenceHighFrame.BackgroundColor = Color.White;
                        this.ConfidenceHighText.TextColor = Color.Gray;
                        break;

                    case 3:
                        this.ConfidenceLowFrame.BackgroundColor = Color.White;
                        this.ConfidenceLowText.TextColor = Color.Gray;

                        this.ConfidenceMediumFrame.BackgroundColor = (Color)Application.Current.Resources["StatusAmber"];
                        this.ConfidenceMediumText.TextColor = Color.White;

                        this.ConfidenceHighFrame.BackgroundColor = Color.White;
                        this.ConfidenceHighText.TextColor = Color.Gray;
                        break;

                    case 4:
                    case 5:
                        this.ConfidenceLowFrame.BackgroundColor = Color.White;
                        this.ConfidenceLowText.TextColor = Color.Gray;

                        this.ConfidenceMediumFrame.BackgroundColor = Color.White;
                        this.ConfidenceMediumText.TextColor = Color.Gray;

                        this.ConfidenceHighFrame.BackgroundColor = (Color)Application.Current.Resources["StatusGreen"];
                        this.ConfidenceHighText.TextColor = Color.White;
                        break;
                }
            }
            else
            {
                // Neither
                Email = StorageService.getValueAsString("confused-email", "");
                // With neither kind of quote, every field comes from local storage, with empty
                // text and -1 indexes as defaults.
                AgeSelectedIndex = StorageService.getValueAsInt("confused-age", -1);
                MileageSelectedIndex = StorageService.getValueAsInt("confused-mileage", -1);
                YearsNCBSelectedIndex = StorageService.getValueAsInt("confused-ncb", -1);
                Location = StorageService.getValueAsString("confused-location", "");
                bool? protect = StorageService.getValueAsBoolean("confused-ncbprotected", false);
                if (protect.HasValue)
                {
                    NCBProtected = protect.Value;
                }
            }
        }

        #endregion

        #region Button handlers
        private async void HandleConfusedMemberViewQuotesClicked(object sender, EventArgs e)
        {
            // The second argument is false because the user chose this path rather than being
            // redirected from a non-car vehicle.
            await GoToConfused(Constants.CONFUSED_USER_REFERRAL, false);
        }

        private async void HandleGuestGetQuoteClicked(object sender, EventArgs e)
        {
            await GoToConfused(Constants.CONFUSED_GUEST_REFERRAL, false);
        }

        /// <summary>
        /// Sends the user to Confused.com with analytics tagged Member or Guest, and Non Car when
        /// the visit follows a rejected Quick Quote.
        /// </summary>
        private async Task GoToConfused(string URL, bool dueToNonCar)
        {
            bool useCopy = false;
            // A URL containing this fragment takes the member path: the email goes to the
            // clipboard with a toast, and useCopy is passed on to ViewURL.
            if (URL.Contains("2469"))
            {
                useCopy = true;

                // copy to clipboard
                Xamarin.Essentials.Clipboard.SetTextAsync(Email);
                hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displayToast, "email address copied to clipboard"));
                AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_CONFUSED_VISIT_SITE, new Dictionary<string, string> { { "Type", "Member" }, { "Non Car", dueToNonCar.ToString() } });
                AnalyticsManager.LegacySubmitUXAnalytic(Constants.UX_ANALYTIC_CONFUSED_MEMBER_CLICKTHROUGH);
            }
            else
            {
                AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_CONFUSED_VISIT_SITE, new Dictionary<string, string> { { "Type", "Guest" }, { "Non Car", dueToNonCar.ToString() } });
                AnalyticsManager.LegacySubmitUXAnalytic(Constants.UX_ANALYTIC_CONFUSED_GUEST_CLICKTHROUGH);
            }
            await Utility.ViewURL(URL, useCopy);
        }

        private async void OpenURL(object sender, EventArgs e)
        {
            // The sender must be a Button whose CommandParameter holds the URL string; any other
            // sender makes the cast throw.
            string URL = (string)((Button)sender).CommandParameter;
            await Utility.ViewURL(URL);
        }
        #endregion

        #region Entry Restictions
        /// <summary>
        /// Cuts the email to MAXIMUM_EMAIL_CHARS. The input must not be null, because Length is
        /// read directly.
        /// </summary>
        private string ValidateEmail(string _chars)
        {
            string result = _chars;

            if (result.Length > Constants.MAXIMUM_EMAIL_CHARS)
            {
                result = result.Substring(0, Constants.MAXIMUM_EMAIL_CHARS);
            }

            return result;
        }

        /// <summary>
        /// Uppercases the text, drops every character that is not A to Z or 0 to 9, then cuts it to
        /// MAXIMUM_POSTCODE_CHARS, so "sw1a 1aa" becomes "SW1A1AA" before that limit applies.
        /// </summary>
        private string ValidateLocation(string _chars)
        {
            string result = _chars;

            Regex rgx = new Regex("[^A-Z0-9]");
            result = rgx.Replace(_chars.ToUpper(), "");

            if (result.Length > Constants.MAXIMUM_POSTCODE_CHARS)
            {
                result = result.Substring(0, Constants.MAXIMUM_POSTCODE_CHARS);
            }

            return result;
        }
        #endregion

        /// <summary>
        /// Completing the entry acts the same as tapping the Quick Quote button.
        /// </summary>
        private void Handle_Completed(object sender, EventArgs e)
        {
            HandleConfusedMemberQuoteClicked(sender, e);
        }

        /// <summary>
        /// An invalid email only logs analytics and shows a prompt. A valid one disables the quote
        /// buttons, filters out non-car vehicles, asks for confirmation where needed, and starts
        /// GetConfusedQuote.
        /// </summary>
        private async void HandleConfusedMemberQuoteClicked(object sender, EventArgs e)
        {
            // check email address

            if (Utility.IsValidEmail(Email))
            {
                // The buttons stay disabled until an outcome handler, a cancel or the non-car path
                // turns them back on.
                enableQuoteButtons(false);

                AnalyticsManager.LegacySubmitUXAnalytic(Constants.UX_ANALYTIC_CONFUSED_GET_QUICK_QUOTE_CLICKED);

                // check is car
                if (!IsConfusedCar(true))
                {
                    // Non-car vehicles cannot get a Quick Quote, so the user is offered the full
                    // site and the buttons are re-enabled.
                    if (await DisplayAlertPopup("GalveTor", "Sorry, we can only provide Quick Quotes for car insurance.\n\nWould you like to visit Confused.com to complete a quote?", "Yes", "No, thanks", null))
                    {
                        await GoToConfused(Constants.CONFUSED_USER_REFERRAL, true);
                    }
                    enableQuoteButtons(true);
                    return;
                }

                StartupResponse startupResponse = await SimpleService.GetStartupResponse(false, false);
                bool canPush = await PushManager.HasPushPermission();

                // Push delivery needs both the server's ConfusedPushQuotesEnabled setting and
                // device permission.
                bool hasPush = startupResponse.ConfusedPushQuotesEnabled && canPush;

                String AlertMessage = "A full quote will take up to 1-minute as we search over 100 insurance providers.";

                // With push available no confirmation is asked and doit stays true. Otherwise one
                // of three prompts decides it, and the tip about notifications appears only when
                // permission was requested before and is still missing.
                bool? doit = true;
                if (!hasPush)
                {
                    if (canPush)
                    {
                        // can get push if needed
                        doit = await DisplayAlertPopup("GalveTor", AlertMessage, "Get Quote", "Cancel", null);
                    }
                    else
                    {
                        // cannot get push
                        bool? hasRequestedPush = StorageService.getValueAsBoolean(Constants.STORAGE_KEY_FOR_PUSH_PERM_REQUESTED, null);

                        // Nullable Equals is true only when a stored value exists and is true, so
                        // a missing entry shows the plain prompt.
                        if (hasRequestedPush.Equals(true))
                        {
                            doit = await DisplayAlertPopup("GalveTor", $"{AlertMessage}\n\nTip: To save waiting, please enable notifcations for GalveTor Car Check.", "Get Quote", "Cancel", null);
                        }
                        else
                        {
                            doit = await DisplayAlertPopup("GalveTor", AlertMessage, "Get Quote", "Cancel", null);
                        }
                    }
                }

                if (doit.Value)
                {
                    AnalyticsManager.LegacySubmitUXAnalytic(Constants.UX_ANALYTIC_CONFUSED_GET_QUICK_QUOTE_OK);

                    // store email to prepopulate next time
                    StorageService.storeString("confused-email", Email);
                    Vdm.PVD.InsuranceData.ConfusedEmailAddress = Email;

                    if (hasPush && startupResponse.ConfusedPushQuotesEnabled)
                    {
                        await DisplayAlertPopup("GalveTor", "We'll get your Quick Quote and notify you when it is ready.\n\nYou can now continue using the app.", "OK", null, null);
                    }

                    // GetConfusedQuote is async void, so this Task completes once that method
                    // first yields, not when the quote arrives. Results and errors come back
                    // through its own main-thread callbacks.
                    await System.Threading.Tasks.Task.Run(() =>
                    {
                        GetConfusedQuote();
                    });
                }
                else
                {
                    enableQuoteButtons(true);
                }
            }
            else
            {
                AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_CONFUSED_MEMBER_QUICK_QUOTE, new Dictionary<string, string> { { "Success", false.ToString() }, { "Error", "Invalid Email" } });
                await DisplayAlertPopup("GalveTor", "Please enter your Confused.com email address.", "OK", null, null);
            }
        }

        /// <summary>
        /// Requests a quote with a push token when one is available and returns, leaving delivery
        /// to the push. Without a token, or when the server turns push off, it polls until a quote
        /// with QuoteHigh, a failed response, a null response or the TWO_MINUTES limit.
        /// </summary>
        public async void GetConfusedQuote()
        {
            string pushToken = null;

            StartupResponse startupResponse = await SimpleService.GetStartupResponse(false, false);

            // Rechecked here because the server setting or the permission may have changed since
            // the button handler ran.
            bool hasPush = startupResponse.ConfusedPushQuotesEnabled && await PushManager.HasPushPermission();
            if (hasPush)
            {
                pushToken = PushManager.getPushToken();
                Logger.Log(this, $"GetConfusedQuote hasPush:{hasPush} token:'{pushToken}' <-- Okay");
            }
            else
            {
                Logger.Log(this, $"GetConfusedQuote hasPush:{hasPush} token:'{pushToken}' <-- No Push Token");
            }

            // A null or empty token counts as none; the request then goes out with a null token
            // and the spinner is shown.
            bool hasPushToken = (pushToken != null && pushToken.Length > 0);

            if (!hasPushToken)
            {
                hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displayInsuranceSpinner, "Getting your Quick Quote..."));
            }

            ConfusedResponse MemberConfusedResponse = await SimpleService.RequestConfusedQuote(Vdm.VehicleDetails.Registration, Email, pushToken);

            // A null response is treated as a request timeout. No other branch then runs, and the
            // timeout handler resets the UI.
            if (MemberConfusedResponse == null)
            {
                HandleConfusedRequestTimeout();
            }
            else
            {
                if (MemberConfusedResponse.Success)
                {
                    // The response's push setting overrides the one read at startup for the rest
                    // of this method.
                    if (startupResponse.ConfusedPushQuotesEnabled != MemberConfusedResponse.ConfusedPushQuotesEnabled)
                    {
                        startupResponse.ConfusedPushQuotesEnabled = MemberConfusedResponse.ConfusedPushQuotesEnabled;
                    }

                    // Push was expected but the server has now disabled it, so polling takes over
                    // under a new spinner.
                    if (!MemberConfusedResponse.ConfusedPushQuotesEnabled && hasPush)
                    {
                        // push has been switched off, so fall back to polling
                        hasPushToken = false;

                        hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displayInsuranceSpinner, "Getting your Quick Quote ..."));
                    }
                    else if (hasPushToken)
                    {
                        // we have it, we can stop here
                        return;
                    }

                    // no push as yet, so we need to call for the quote
                    var stopWatch = new System.Diagnostics.Stopwatch();
                    stopWatch.Start();

                    // FTT makes the first call after TWENTY_SECONDS go out at once; after that,
                    // calls wait FIVE_SECONDS from the last one.
                    bool FTT = true;
                    // Stays true only when the loop ends by running out of time; every break
                    // clears it.
                    bool TimerExpired = true;

                    bool PerformFiveSecondCheck = true;
                    bool PerformTenSecondCheck = true;

                    // Time at which the last repeating poll finished, measured against the
                    // stopwatch.
                    TimeSpan _5s = stopWatch.Elapsed;

                    // Each poll stops on a null response, which is handled as a timeout and
                    // returns. It also stops on success with QuoteHigh set, or on an unsuccessful
                    // response, which is passed on for handling. A success without QuoteHigh means
                    // the quote is not ready and polling continues.
                    while (stopWatch.Elapsed.TotalMinutes < TWO_MINUTES)  // poll for 2 minutes
                    {
                        // One-off check once FIVE_SECONDS have passed, guarded by its flag so it
                        // runs a single time.
                        if ((stopWatch.Elapsed.TotalSeconds >= FIVE_SECONDS) && PerformFiveSecondCheck)
                        {
                            MemberConfusedResponse = await SimpleService.RequestConfusedQuote(Vdm.VehicleDetails.Registration, Email, null);
                            if (MemberConfusedResponse == null)
                            {
                                HandleConfusedRequestTimeout();
                                return;
                            }
                            else if (MemberConfusedResponse.Success)
                            {
                                if (MemberConfusedResponse.QuoteHigh != null)
                                {
                                    TimerExpired = false;
                                    break;
                                }
                            }
                            else
                            {
                                TimerExpired = false;
                                break;
                            }

                            PerformFiveSecondCheck = false;

                            //
                            // Prompt for push permission if we don't have it, that way we don't have to force the issue on start
                            //
                            hasPush = startupResponse.ConfusedPushQuotesEnabled && !(await PushManager.HasPushPermission());
                            if (hasPush)
                            {
                                bool? previouslyAsked = StorageService.getValueAsBoolean(Constants.STORAGE_KEY_FOR_PUSH_PERM_REQUESTED, null);
                                // Nullable Equals(null) is true when nothing was stored, so the
                                // offer appears if the user was never asked or declined before.
                                if (previouslyAsked.Equals(null) || previouslyAsked.Equals(false))
                                {
                                    Device.BeginInvokeOnMainThread(async () =>
                                    {
                                        if (await DisplayAlertPopup("GalveTor", "Bored of this spinner?\n\nWe can deliver your next quote by notification if you'd prefer?", "Yes please", "No, thanks", null))
                                        {
                                            // The flag is stored only when the user accepts,
                                            // before the device registers for notifications.
                                            StorageService.storeBoolean(Constants.STORAGE_KEY_FOR_PUSH_PERM_REQUESTED, true);
                                            await Plugin.CrossShovePlugin.CrossShovePlugin.Current.RegisterDevice();
                                        }
                                    });
                                }
                            }
                        }

                        // Second one-off check after TEN_SECONDS, with the same stop rules as the
                        // first.
                        if ((stopWatch.Elapsed.TotalSeconds >= TEN_SECONDS) && PerformTenSecondCheck)
                        {
                            MemberConfusedResponse = await SimpleService.RequestConfusedQuote(Vdm.VehicleDetails.Registration, Email, null);
                            if (MemberConfusedResponse == null)
                            {
                                HandleConfusedRequestTimeout();
                                return;
                            }
                            else if (MemberConfusedResponse.Success)
                            {
                                if (MemberConfusedResponse.QuoteHigh != null)
                                {
                                    TimerExpired = false;
                                    break;
                                }
                            }
                            else
                            {
                                TimerExpired = false;
                                break;
                            }

                            PerformTenSecondCheck = false;
                        }

                        // From TWENTY_SECONDS on, polls repeat on the FIVE_SECONDS interval.
                        if (stopWatch.Elapsed.TotalSeconds >= TWENTY_SECONDS)
                        {
                            // calls will be made every 5 seconds
                            if ((FTT || stopWatch.Elapsed.TotalSeconds - _5s.TotalSeconds >= FIVE_SECONDS))
                            {
                                MemberConfusedResponse = await SimpleService.RequestConfusedQuote(Vdm.VehicleDetails.Registration, Email, null);
                                if (MemberConfusedResponse == null)
                                {
                                    HandleConfusedRequestTimeout();
                                    return;
                                }
                                else if (MemberConfusedResponse.Success)
                                {
                                    if (MemberConfusedResponse.QuoteHigh != null)
                                    {
                                        TimerExpired = false;
                                        break;
                                    }
                                }
                                else
                                {
                                    TimerExpired = false;
                                    break;
                                }
                                // Recorded after the response returns, so the interval counts from
                                // the end of the last request, not its start.
                                _5s = stopWatch.Elapsed;
                                FTT = false;
                            }
                        }
                    }
                    // By this point hasPushToken is always false, because the token path returned
                    // earlier, so the spinner is dismissed here.
                    if (!hasPushToken)
                    {
                        hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissInsuranceSpinner));
                    }

                    // there's been a response, so let's process it
                    // ... need to do this on the UI thread
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // Only a loop that ran out of time reaches this alert; any other exit
                        // passes the last response, successful or not, to HandleConfusedResponse.
                        if (TimerExpired)
                        {
                            AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_CONFUSED_MEMBER_QUICK_QUOTE, new Dictionary<string, string> { { "Success", false.ToString() }, { "Error", "Timed Out" } });

                            AlertSendEmail(
                                "GalveTor",
                                "The Quick Quote service timed out, please email us.",
                                "Quick Quote Timeout",
                                Vdm.VehicleDetails.Registration + "\n" + Email);

                            enableQuoteButtons(true);
                        }
                        else
                        {
                            await HandleConfusedResponse(MemberConfusedResponse);
                        }
                    });
                }
                else
                {
                    // there's been a response, so let's process it
                    // ... need to do this on the UI thread
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // An unsuccessful first response skips polling; the spinner is dismissed
                        // and the service message decides which alert appears.
                        hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissInsuranceSpinner));

                        AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_CONFUSED_MEMBER_QUICK_QUOTE, new Dictionary<string, string> { { "Success", false.ToString() }, { "Error", MemberConfusedResponse.ServiceMessage } });

                        // A missing service message falls back to generic text, so the lowercase
                        // checks below never see null.
                        string Message = MemberConfusedResponse.ServiceMessage ?? "Unexpected issue - no further error details provided.";
                        // Matched in lowercase: a registration message explains that a
                        // Confused.com account is needed, and a vehicle lookup error offers the
                        // full site with Non Car set.
                        if (Message.ToLower().Contains("please register with"))
                        {
                            await DisplayAlertPopup("GalveTor", "To use the Quick Quote service you need to be registered with Confused.com", "OK", null, null);
                        }
                        else if (Message.ToLower().Contains("vehicle lookup error"))
                        {
                            if (await DisplayAlertPopup("GalveTor", "Sorry, Confused.com require a few more details for this vehicle.\n\nWould you like to visit Confused.com to complete your quote?", "Yes", "No, thanks", null))
                            {
                                await GoToConfused(Constants.CONFUSED_USER_REFERRAL, true);
                            }
                        }
                        else
                        {
                            AlertSendEmail(
                                "GalveTor",
                                Message,
                                "Quick Quote Service",
                                Vdm.VehicleDetails.Registration + "\n" + Email + "\n" + Message);
                        }

                        hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissInsuranceSpinner));
                        // Every path through this failure handler ends with the buttons enabled
                        // again.
                        enableQuoteButtons(true);
                    });
                }
            }
        }

        /// <summary>
        /// Called from the worker-thread flow whenever the service returns null, so the analytics,
        /// spinner dismissal, email alert and button reset are all moved to the main thread.
        /// </summary>
        private void HandleConfusedRequestTimeout()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_CONFUSED_MEMBER_QUICK_QUOTE, new Dictionary<string, string> { { "Success", false.ToString() }, { "Error", "Request Timed Out" } });
                hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissInsuranceSpinner));

                AlertSendEmail(
                    "GalveTor",
                    "The Quick Quote service timed out.\n\nPlease email us",
                    "Quick Quote Timeout",
                    Vdm.VehicleDetails.Registration + "\n" + Email);

                enableQuoteButtons(true);
            });
        }
    }
}
