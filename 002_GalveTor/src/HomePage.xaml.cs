/*
 * Runs the home screen where a vehicle is looked up by registration, either typed in or read from
 * a photo by a cloud number-plate recognition (ANPR) call. A typed search passes through
 * PreventStart and then IsValidOrSuggestionPickedByUser. That format check may rewrite
 * UnformattedVehicleReg with a suggestion, open a popup of alternatives, or stop; when it passes,
 * PerformVehicleSearch runs. ANPR runs go one at a time, count free uses in local storage, and
 * send their readings either straight into a search or to RegistrationResolverPopup. Choices made
 * in that popup come back through HandleRegistrationResolver. The page is its own binding context,
 * and hub messages about login and premium purchases switch the profile and premium indicators.
 */
using FFImageLoading;
using FFImageLoading.Transformations;
using Ninject;
using Plugin.DeviceInfo;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Syncfusion.SfChart.XForms;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using GalveTor.CustomRenderers;
using GalveTor.Models.Entities;
using GalveTor.Popups;
using GalveTor.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace GalveTor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : CustomKeyboardPage
    {
        // Helpers
        private const int MAXIMUM_REGISTRATION_AUTO_FIX_SEARCHES = 10;

        // Custom command hints
        private const string NO_PREMIUM = "NOPREM";
        private const string DEV_ENVIRONMENT = "DEV";
        private const string DEV_ENVIRONMENT_DEFAULT_IP = "DEVD";
        private const string LIVE_ENVIRONMENT = "LIVE";
        private const string UAT_ENVIRONMENT = "UAT";
        private const string LOAD_TEST_GARAGE = "TESTGARAGE";
        private const string SHOVE_DIAGNOSTICS = "SHOVE";
        private const string ENABLE_REG_CHECK = "CHKREG";
        private const string DISABLE_REG_CHECK = "NOCHK";
        private const string DISABLE_REG_LIMIT = "NOLIMIT";
        private const string ENABLE_DEV_MODE = "DEVMODE";
        private const string PREMIUM = "IAPPREMIUM";
        private const string IMAGE_FIX = "IMAGEFIX";
        private const string DELETE_GARAGE = "DELETEG";
        private const string NEW_VERSION = "NEWVERS";
        private const string CRASH = "CRASH";
        private const string QUOTE1 = "QUOTE1";
        private const string QUOTE2 = "QUOTE2";
        private const string NOTIFY = "NOTIFY";
        private const string CONSUME_ALL_PURCHASES = "CONSUME";
        private const string CONPREM = "CONPREM";

        // Invalid entry handling
        private const string INVALID_REGISTRATION_TITLE = "Invalid Registration Format";
        /// <summary>
        /// Shown for typed searches when the format check finds no suggestions at all or more than
        /// MAXIMUM_REGISTRATION_AUTO_FIX_SEARCHES of them.
        /// </summary>
        private const string COMMON_FORMATTING_MESSAGE = "Please check registration is in the correct format, common typos are:\n\n" +
                                                         "Letter I / number 1\n" +
                                                         "Letter L / number 1\n" +
                                                         "Letter O / number 0\n" +
                                                         "Letter B / number 8\n\n" +
                                                         "If you need further support please email us";

        /// <summary>
        /// Page background for each service environment, picked once in
        /// RefreshDisplayForBaseUrlChange during construction.
        /// </summary>
        private readonly Color DEV_BACKGROUND_COLOR = Color.LightGray;
        private readonly Color UAT_BACKGROUND_COLOR = Color.Orange;
        private readonly Color LIVE_BACKGROUND_COLOR = Color.White;

        /// <summary>
        /// Set through SetFieldIgnoreEquals, while the flag properties below use SetField.
        /// </summary>
        private string _FormattedVehicleReg = string.Empty;
        public string FormattedVehicleReg
        {
            get => _FormattedVehicleReg;
            set => SetFieldIgnoreEquals(ref _FormattedVehicleReg, value);
        }

        /// <summary>
        /// The registration that the format check validates and the search uses; ANPR readings and
        /// accepted suggestions overwrite it before a search starts.
        /// </summary>
        private string _UnformattedVehicleReg = string.Empty;
        public string UnformattedVehicleReg
        {
            get => _UnformattedVehicleReg;
            set => SetFieldIgnoreEquals(ref _UnformattedVehicleReg, value);
        }

        private bool _SearchBtnIsValid;
        public bool SearchBtnIsValid
        {
            get => _SearchBtnIsValid;
            set => SetField(ref _SearchBtnIsValid, value);
        }

        /// <summary>
        /// Starts true, so the log-in prompt shows until the constructor or an AuthResponse reports
        /// a logged-in user.
        /// </summary>
        private bool _LogInPromptVisible = true;
        public bool LogInPromptVisible
        {
            get => _LogInPromptVisible;
            set => SetField(ref _LogInPromptVisible, value);
        }

        private bool _MyProfileVisible;
        public bool MyProfileVisible
        {
            get => _MyProfileVisible;
            set => SetField(ref _MyProfileVisible, value);
        }

        /// <summary>
        /// Path of the image last taken or picked for ANPR; it is passed to ANPRPopup.
        /// </summary>
        private string _ANPRImagePath;
        public string ANPRImagePath
        {
            get => _ANPRImagePath;
            set => SetField(ref _ANPRImagePath, value);
        }

        /// <summary>
        /// Resolves the IObjectFactory that supplies the purchase manager, and the local
        /// notification service used for stats.
        /// </summary>
        readonly StandardKernel kernel = NinjectKernel.Instance.kernel;
        /// <summary>
        /// True only until the first OnAppearing, so the logo animation and the new-version check
        /// run once per page instance.
        /// </summary>
        private bool newAppLaunch = true;
        /// <summary>
        /// When false, IsValidOrSuggestionPickedByUser returns true without any format check.
        /// </summary>
        private bool regFormatCheckEnabled = true;
        /// <summary>
        /// Bound from XAML: the long press picks a stored image and the short press takes a photo,
        /// and both go through the RunANPRClicked guard.
        /// </summary>
        public ICommand ANPRLongPressCommand { get; protected set; }
        public ICommand ANPRShortPressCommand { get; protected set; }
        /// <summary>
        /// Parent animation that receives its children on first appearance and is then committed
        /// once.
        /// </summary>
        private Animation ParentLogoAnimation = new Animation();

        /// <summary>
        /// Local copy of the stored "anpr-uses" count; ANPRClicked reads it for non-premium users
        /// and DisplayANPRPopup increments and stores it.
        /// </summary>
        private int ANPRUses;
        /// <summary>
        /// Set once the auto-sync stats have been sent, so later appearances skip the call.
        /// </summary>
        private bool sendAutoSyncStats;
        /// <summary>
        /// Re-entry guard for RunANPRClicked.
        /// </summary>
        private bool anprInAction;

        /// <summary>
        /// When false, leaving the page clears the status bar's new-version notice.
        /// </summary>
        private bool devMode;

        /// <summary>
        /// Rebuilt for each analysed image; read by the confidence and plate-count checks in
        /// ANPRClicked.
        /// </summary>
        private ANPRImageResultModel ANPRImageResult;

        private readonly AuthService authService;
        private readonly ProfilePage profilePage;
        private readonly ILocalStorageService storageService;

        /// <summary>
        /// The same instance is handed to ProfilePage and used here for the cloud ANPR call.
        /// </summary>
        public SimpleService simpleService = new SimpleService();
        
        /// <summary>
        /// Sets Android soft-keyboard resizing, builds the UI, colours the background for the
        /// environment, keeps the services, builds ProfilePage once and sets up the ANPR commands.
        /// BindingContext is set last, after the login state and subscriptions are in place.
        /// </summary>
        public HomePage(ILocalStorageService _storageService, AuthService _authService, BackupService _backupService)
        {
            // Resize the screen on keyboard show/hide
            Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Resize);

            InitializeComponent();
            RefreshDisplayForBaseUrlChange();

            storageService = _storageService;
            authService = _authService;
            // ProfilePage is created once and shares this page's services and its SimpleService
            // instance.
            profilePage = new ProfilePage(_authService, _backupService, _storageService, simpleService);

            ANPRLongPressCommand = new Command(async () => await RunANPRClicked(true));

            ANPRShortPressCommand = new Command(async () => await RunANPRClicked(false));

            // Matches the logged-in branch of HandleAuthResponse, so the page starts in the right
            // state before any AuthResponse arrives; ProfileImage exists only after
            // InitializeComponent.
            if (authService.IsLoggedIn())
            {
                MyProfileVisible = true;
                LogInPromptVisible = false;
                ProfileImage.TextColor = (Color)Xamarin.Forms.Application.Current.Resources["VSBlue"];
            }

            // Subscriptions keyed on this page; later login changes and premium purchases update
            // the indicators while the page stays loaded.
            hub.Subscribe<AuthResponse>(this, HandleAuthResponse);
            hub.Subscribe<IapPremiumPurchaseChangeEvent>(this, IapPremiumPurchaseChangeEvent);

            BindingContext = this;
        }

        private void HandleAuthResponse(AuthResponse authResponse)
        {
            // Logged in shows the profile entry with a VSBlue icon; logged out shows the prompt
            // with a VSGreen icon. Both colours come from the application resources.
            if (authResponse.IsLoggedIn)
            {
                LogInPromptVisible = false;
                MyProfileVisible = true;
                ProfileImage.TextColor = (Color)Xamarin.Forms.Application.Current.Resources["VSBlue"];
            }
            else
            {
                LogInPromptVisible = true;
                MyProfileVisible = false;
                ProfileImage.TextColor = (Color)Xamarin.Forms.Application.Current.Resources["VSGreen"];
            }
        }

        private void IapPremiumPurchaseChangeEvent(IapPremiumPurchaseChangeEvent iapPremiumPurchaseChangeEvent)
        {
            PremiumLogoEnablement(iapPremiumPurchaseChangeEvent.PremiumIapIsPurchased);
        }

        /// <summary>
        /// Switches only the visibility of the premium label.
        /// </summary>
        private void PremiumLogoEnablement(bool enable)
        {
            if (enable)
            {
                PremiumTopText.IsVisible = true;
            }
            else
            {
                PremiumTopText.IsVisible = false;
            }
        }

        /// <summary>
        /// The checks run in order: a base URL containing "8084" gives grey, a URL equal to the UAT
        /// URL gives orange, and anything else gives white. A UAT URL that also contained "8084"
        /// would therefore show grey.
        /// </summary>
        private void RefreshDisplayForBaseUrlChange()
        {
            if (Constants.BASE_SERVICE_URL.Contains("8084"))
            {
                BackgroundColor = DEV_BACKGROUND_COLOR;
            }
            else if (Constants.UAT_BASE_URL.Equals(Constants.BASE_SERVICE_URL))
            {
                BackgroundColor = UAT_BACKGROUND_COLOR;
            }
            else
            {
                BackgroundColor = LIVE_BACKGROUND_COLOR;
            }
        }

        /// <summary>
        /// Leaving the page hides the status bar's new-version notice unless devMode is set.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (!devMode)
                StatusBar.DisplayNewVersion = false;
        }

        /// <summary>
        /// Gets the purchase manager first, because both the animation's finish callback and the
        /// final premium check use it. Errors in this first block are logged and the user is
        /// offered a support email; the stats block has its own try so it cannot raise the alert.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                // Show premium status on initial appear
                PurchaseManager purchaseManager = await kernel.Get<IObjectFactory>().GetPurchaseManager();

                // Runs once: the flag is cleared before the animations are built so they are never
                // added twice.
                if (newAppLaunch)
                {
                    newAppLaunch = false;
                    SetLogoOpacityAnimation();
                    FlashLogoLightsAnimation();

                    uint AnimationDuration = 2000;
                    // Runs over 2000 ms with a 16 ms frame rate. Child ranges are fractions of
                    // that time: the logo fades in over the first 1000 ms and the lights change
                    // over three steps of about 333 ms each. The finish callback forces the logo
                    // fully visible and the lights hidden, then refreshes the premium label.
                    ParentLogoAnimation.Commit(this, "LogoAnimations", 16, AnimationDuration, null, (double v, bool c) =>
                    {
                        ImageLogo.Opacity = 1.0;
                        ImageLogoLights.Opacity = 0.0;
                        PremiumLogoEnablement(purchaseManager.HasAnyPremium());
                    });

                    // The new-version popup is shown only for an updated install, not on first
                    // use.
                    if (GalveTorApp.IsNewAppVersion && !GalveTorApp.IsFirstUse)
                    {
                        DisplayNewVersionPopup();
                    }
                }

                // If the vehicle held in Vdm is no longer in the garage, its photo file is deleted
                // and Vdm is reset to an empty model.
                if (Vdm.VehicleDetails.Registration != null)
                {
                    if (!VelmeVikService.Instance.IsInGarage(Vdm.VehicleDetails.Registration))
                    {
                        await PhotoService.DeletePhotoFile(Vdm);
                        Vdm = new VelmeVikModel();
                    }
                }

                PremiumLogoEnablement(purchaseManager.HasAnyPremium());
            }
            catch (Exception ex)
            {
                AnalyticsManager.HandleException(Constants.EXCEPTION_SUMMARY_HOME_PAGE_ON_APPEARING, this, ex);

                AlertSendEmail("GalveTor", "Sorry, an error occurred\n\nPlease email us if you need support",
                    "Caught Exception", "HomePage.OnAppearing()\n\n" + ex.Message);
            }

            // Catch all exceptions to ensure that `OnAppearing ` does not error due to telemetry gathering
            try
            {
                // Not awaited, so OnAppearing returns at once. The flag is set only after
                // AutoSyncStats returns, inside the background task.
                Task.Run(() =>
                {
                    if (!sendAutoSyncStats)
                    {
                        var LocalNoticationSvc = kernel.Get<ISimpleLocalNotificationService>();
                        LocalNoticationSvc.AutoSyncStats(storageService);
                        sendAutoSyncStats = true;
                    }
                });
            }
            catch (Exception ex)
            {
                AnalyticsManager.HandleException(Constants.EXCEPTION_SUMMARY_HOME_PAGE_ON_APPEARING, this, ex);
            }
        }

        private void SetLogoOpacityAnimation()
        {
            // Logo opacity goes from 0 to 1 over the first half of the parent animation.
            Animation childAnimation1 = new Animation((v) => ImageLogo.Opacity = v, 0, 1);

            ParentLogoAnimation.Add(0, 0.5, childAnimation1);

        }

        private void FlashLogoLightsAnimation()
        {
            // Three steps for the lights: on, off, on. They end fully lit until the finish
            // callback sets their opacity to 0.
            Animation childAnimation1 = new Animation(v => ImageLogoLights.Opacity = v, 0, 1);
            Animation childAnimation2 = new Animation(v => ImageLogoLights.Opacity = v, 1, 0);
            Animation childAnimation3 = new Animation(v => ImageLogoLights.Opacity = v, 0, 1);

            // Set each animation timing in percentage. 0% (0.0) - 100% (1).
            ParentLogoAnimation.Add(0.5, 0.6667, childAnimation1);
            ParentLogoAnimation.Add(0.6667, 0.8334, childAnimation2);
            ParentLogoAnimation.Add(0.8334, 1.0, childAnimation3);
        }

        /// <summary>
        /// Builds the popup, then hands Utility.DisplayPopup the push to PopupNavigation as a
        /// callback, with the popup's type and name.
        /// </summary>
        private async void DisplayNewVersionPopup()
        {
            var popup = new NewVersionPopup();
            await Utility.DisplayPopup(popup, typeof(NewVersionPopup), nameof(NewVersionPopup), async () =>
            {
                await PopupNavigation.Instance.PushAsync(popup, false);
            });
        }

        /// <summary>
        /// Entry point for a popup that returns a chosen vehicle. For ANPR, the model is stored in
        /// Vdm and shown in ANPRPopup. If the vehicle is already in the garage, the garage copy is
        /// loaded and viewed. Otherwise it becomes LastVdm, goes into search history, and is
        /// viewed. The entry is cleared on every path.
        /// </summary>
        public async Task HandleRegistrationResolver(VelmeVikModel _vdm, bool _isANPR)
        {
            // If _isANPR present results as no matches the real search result
            if (_isANPR)
            {
                Vdm = _vdm;
                await Task.Delay(250);
                await DisplayANPRPopup();
            }
            else if (VelmeVikService.Instance.IsInGarage(_vdm.VehicleDetails.Registration))
            {
                await LoadFromGarage(_vdm.VehicleDetails.Registration, _vdm);
                hub.Publish(new ShowPageEvent(ShowPageEvent.PageTypeEnum.TabbedViewPage));
                // Publishes the stored garage model from GetVdm, not the model passed in.
                hub.Publish(new ViewVehicleDetailsEvent(VelmeVikService.Instance.GetVdm(_vdm.VehicleDetails.Registration)));
            }
            else
            {
                // The null check here covers only this last branch.
                if (_vdm != null)
                {
                    VelmeVikService.Instance.LastVdm = _vdm;
                    VelmeVikService.Instance.AddToSearchHistory(_vdm);
                }

                hub.Publish(new ShowPageEvent(ShowPageEvent.PageTypeEnum.TabbedViewPage));
                hub.Publish(new ViewVehicleDetailsEvent(_vdm));
            }

            ClearVehicleReg();
        }

        /// <summary>
        /// Records the search with "Search Button" as the technique, then runs the normal search
        /// with history enabled.
        /// </summary>
        private void SearchButtonClickedWrapper(object sender, EventArgs e)
        {
            AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_VEHICLE_SEARCH, new Dictionary<string, string>
                    {
                        { "Technique", "Search Button" }
                    });

            SearchButtonClicked(sender, e);
        }

        /// <summary>
        /// PreventStart returning true blocks the search and clears the entry. Otherwise the format
        /// check may rewrite UnformattedVehicleReg or open a popup, and only a true result goes on
        /// to PerformVehicleSearch. On error the spinner is dismissed so it is not left on screen.
        /// </summary>
        public async void SearchButtonClicked(object sender, EventArgs e, bool addToSearchHistory = true)
        {
            try
            {
                if (!await PreventStart())
                {
                    // Search only when the term is valid or a suggestion was picked
                    if (await IsValidOrSuggestionPickedByUser())
                    {
                        await PerformVehicleSearch(addToSearchHistory);
                    }
                }
                else
                {
                    ClearVehicleReg();
                }
            }
            catch (Exception ex)
            {
                hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner));
                AnalyticsManager.HandleException(Constants.EXCEPTION_SUMMARY_ERROR_SEARCHING, this, ex);
                AlertSendEmail("GalveTor", "Sorry, an error occurred\n\nPlease email us if you need support",
                   "Caught Exception", "HomePage.SearchButtonClicked()\n\n" + ex.Message);
            }
        }

        // One ANPR run at a time; the guard is cleared, and the spinner dismissed, also when the run fails.
        private async Task RunANPRClicked(bool IsLongPress)
        {
            // A second press during an active run is dropped, not queued.
            if (anprInAction)
                return;

            anprInAction = true;
            try
            {
                await ANPRClicked(IsLongPress);
            }
            catch (Exception ex)
            {
                hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner));
                AnalyticsManager.HandleException(Constants.EXCEPTION_SUMMARY_ERROR_SEARCHING, this, ex);
                AlertSendEmail("GalveTor", "Sorry, an error occurred\n\nPlease email us if you need support",
                   "Caught Exception", "HomePage.ANPRClicked()\n\n" + ex.Message);
            }
            finally
            {
                anprInAction = false;
            }
        }

        /// <summary>
        /// Flow: first-use hints, a free-tier limit check, photo capture or pick, a cloud ANPR
        /// call, then a search, a choice popup, or a retry prompt depending on the result. A retry
        /// calls this method again, so the limit and first-use checks run again.
        /// </summary>
        public async Task ANPRClicked(bool IsLongPress)
        {
            if (!await PreventStart())
            {
                // The usage hints appear once; the stored flag is then set to false.
                bool firstANPRUse = storageService.getValueAsBoolean("first-anpr-use", true).Value;
                if (firstANPRUse)
                {
                    await DisplayAlertPopup("GalveTor ANPR", "• Tap the ANPR button to use the camera or press and hold to load an image.\n\n" +
                        "• For best results try to get a head on view of the number plate from 1 to 5 metres.\n\n" +
                        "• ANPR is good but not perfect!  Results will depend on the quality of the image.\n\n•  Problematic registration? Got a feature request?  Please get in touch.", "OK");
                    storageService.storeBoolean("first-anpr-use", false);
                }

                PurchaseManager PurchaseManager = await kernel.Get<IObjectFactory>().GetPurchaseManager();
                if (!PurchaseManager.HasAnyPremium())
                {
                    // Free users are blocked once the stored count exceeds 2: counts 0, 1 and 2
                    // may run and 3 stops here. The count rises only in DisplayANPRPopup, so only
                    // runs that reach the ANPR popup use up a free go.
                    ANPRUses = storageService.getValueAsInt("anpr-uses", 0);
                    if (ANPRUses > 2)
                    {
                        if (await DisplayAlertPopup("Premium Feature", "You have reached your free usage limit\n\nPlease upgrade to continue using this feature", "View Details"))
                        {
                            await DisplayPremiumDetails(Constants.ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_LIMIT_ANPR);
                        }
                        return;
                    }
                }

                if (Device.RuntimePlatform.Equals(Device.iOS))
                {
                    AnalyticsManager.LegacySubmitUXAnalytic(Constants.UX_ANALYTIC_ANPR_CLICKED_IOS);
                }
                else
                {
                    AnalyticsManager.LegacySubmitUXAnalytic(Constants.UX_ANALYTIC_ANPR_CLICKED_ANDROID);
                }

                MediaFile imageData = null;
                // Both paths ask for a custom size capped at 600 pixels, 92% JPEG quality and no
                // metadata. The camera path uses the rear camera without cropping or saving to the
                // album.
                if (IsLongPress)
                {
                    // Pick Photo
                    imageData = await PhotoService.PickPhoto(new PickMediaOptions
                    {
                        PhotoSize = Plugin.Media.Abstractions.PhotoSize.Custom,
                        MaxWidthHeight = 600,
                        CustomPhotoSize = 50,
                        CompressionQuality = 92,
                        SaveMetaData = false
                    });
                }
                else
                {
                    // Take Photo
                    imageData = await PhotoService.TakePhoto(new StoreCameraMediaOptions
                    {
                        PhotoSize = Plugin.Media.Abstractions.PhotoSize.Custom,
                        MaxWidthHeight = 600,
                        DefaultCamera = Plugin.Media.Abstractions.CameraDevice.Rear,
                        CompressionQuality = 92,
                        AllowCropping = false,
                        SaveMetaData = false,
                        SaveToAlbum = false
                    });
                }

                // A cancelled capture or pick returns null and ends the run quietly.
                if (imageData != null)
                {
                    ANPRImagePath = imageData.Path;
                    // The spinner surrounds only the cloud call and is dismissed as soon as the
                    // response returns.
                    hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displaySpinner, "Analysing image..."));
                    AnprResponse anprResponse = await simpleService.ProcessCloudAnpr(imageData);
                    hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner));

                    // The first entry sets the best plate and confidence, and every entry, the
                    // first included, is added to FoundLicencePlates. For readings AB12CDE at 80
                    // and AB12CDF at 60, the best is AB12CDE at 80 with two plates found, which
                    // leads to the multi-plate path.
                    if (anprResponse.Success && anprResponse.List.Count > 0)
                    {
                        ANPRImageResult = null;
                        anprResponse.List.ForEach(anprEntry =>
                        {
                            if (ANPRImageResult == null)
                            {
                                ANPRImageResult = new ANPRImageResultModel
                                {
                                    BestConfidence = (float)anprEntry.Confidence,
                                    BestLicencePlate = anprEntry.Vrm,
                                    Success = true
                                };
                            }
                            ANPRImageResult.FoundLicencePlates.Add(anprEntry.Vrm);
                        });
                    }
                    else
                    {
                        // On failure the service message is kept so the retry prompt can show it
                        // in place of the generic text.
                        ANPRImageResult = new ANPRImageResultModel
                        {
                            Success = false,
                            Message = anprResponse.ServiceMessage
                        };
                    }

                    // Needs a successful result whose first-entry confidence is at least 75;
                    // anything else leads to the retry prompt below.
                    if (ANPRImageResult.Success && ANPRImageResult.BestConfidence >= 75)
                    {
                        if (ANPRImageResult.FoundLicencePlates.Count == 1)
                        {
                            // Perform search
                            UnformattedVehicleReg = ANPRImageResult.BestLicencePlate;
                            // Passing true means one suggestion is applied without asking, and no
                            // suggestions or too many open the not-found ANPR popup.
                            if (await IsValidOrSuggestionPickedByUser(true))
                            {
                                await PerformVehicleSearch(true, true);
                            }
                        }
                        else
                        {
                            // Valid readings are kept as they are, and invalid ones are replaced
                            // by their format suggestions. Each suggestion is copied into a new
                            // RegistrationSuggestion, and duplicates are not removed.
                            List<RegistrationSuggestion> ANPRRegistrations = new List<RegistrationSuggestion>();
                            foreach (string reg in ANPRImageResult.FoundLicencePlates)
                            {
                                if (!RegistrationHelper.IsValid(reg))
                                {
                                    var suggestions = RegistrationHelper.GetSuggestions(reg);
                                    foreach (var suggestion in suggestions)
                                    {
                                        // Fresh copy of each search result instead of sharing the object
                                        ANPRRegistrations.Add(new RegistrationSuggestion(suggestion.SuggestedReg));
                                    }
                                }
                                else
                                {
                                    ANPRRegistrations.Add(new RegistrationSuggestion(reg));
                                }
                            }

                            // No usable candidate: the image is deleted and the user may retry. A
                            // retry restarts the whole method with the same capture mode.
                            if (ANPRRegistrations.Count == 0)
                            {
                                DeleteANPRImage();
                                hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner));

                                if (await DisplayAlertPopup("GalveTor", ANPRImageResult.Message ??
                                    "Unable to determine the vehicle registration from image.\n\n" +
                                    "Please try again.", "Try Again", "Cancel"))
                                {
                                    await ANPRClicked(IsLongPress);
                                }
                            }

                            // One candidate is searched directly. Two or more open
                            // RegistrationResolverPopup in ANPR mode, with this page passed in for
                            // the callback.
                            if (ANPRRegistrations.Count == 1)
                            {
                                // Perform search
                                UnformattedVehicleReg = ANPRRegistrations[0].SuggestedReg;
                                if (await IsValidOrSuggestionPickedByUser(true))
                                {
                                    await PerformVehicleSearch(true, true);
                                }
                            }

                            if (ANPRRegistrations.Count > 1)
                            {
                                // Display ANPR results popup
                                await Task.Delay(250);
                                var popup = new RegistrationResolverPopup(this, ANPRRegistrations, true);
                                await Utility.DisplayPopup(popup, typeof(RegistrationResolverPopup), nameof(RegistrationResolverPopup), async () =>
                                {
                                    await PopupNavigation.Instance.PushAsync(popup, false);
                                });
                            }
                        }
                    }
                    else
                    {
                        // Failed reads and readings under 75 confidence delete the image and offer
                        // a retry after a 250 ms pause.
                        DeleteANPRImage();

                        // No result or the best result is under 75% confidence 
                        // Display an alert asking if user would like to try again

                        hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner));

                        if (await DisplayAlertPopup("GalveTor", ANPRImageResult.Message ??
                            "Unable to determine the vehicle registration from image.\n\n" +
                            "Please try again.", "Try Again", "Cancel"))
                        {
                            await Task.Delay(250);
                            await ANPRClicked(IsLongPress);
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Shows the ANPR result for the vehicle in Vdm together with the image. For free users it
        /// first increments and stores the use count, which is the count checked in ANPRClicked.
        /// The popup is told whether the user is on the free tier and whether they are logged in.
        /// </summary>
        private async Task DisplayANPRPopup()
        {
            PurchaseManager PurchaseManager = await kernel.Get<IObjectFactory>().GetPurchaseManager();

            if (!PurchaseManager.HasAnyPremium())
            {
                // Pre-increment: the stored value is the new count, so 2 becomes 3 and the next
                // ANPRClicked is blocked.
                storageService.storeInt("anpr-uses", ++ANPRUses);
            }

            hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner));

            var popup = new ANPRPopup(this, Vdm, ANPRImagePath, !PurchaseManager.HasAnyPremium(), authService.IsLoggedIn());
            await Utility.DisplayPopup(popup, typeof(ANPRPopup), nameof(ANPRPopup), async () =>
            {
                await PopupNavigation.Instance.PushAsync(popup, false);
            });

            ClearVehicleReg();
        }

        /// <summary>
        /// Closes the top popup and deletes the current image before starting a new run. The flag
        /// is passed on as IsLongPress, so true picks a stored image and false opens the camera.
        /// </summary>
        public async Task ReLaunchANPR(bool IsImageSelection)
        {
            await PopupNavigation.Instance.PopAsync(false);
            await DeleteANPRImage();
            await ANPRClicked(IsImageSelection);
        }

        /// <summary>
        /// Returns true only when the caller should search now, which may come after rewriting
        /// UnformattedVehicleReg. The branch depends on the number of suggestions: 0 shows an alert
        /// or the not-found ANPR popup; 1 is applied automatically for ANPR or after confirmation;
        /// 2 to 10 open the resolver popup and return false because the popup takes over; more than
        /// 10 are handled like 0.
        /// </summary>
        private async Task<bool> IsValidOrSuggestionPickedByUser(bool isANPRSearch = false)
        {
            if (!regFormatCheckEnabled)
            {
                return true;
            }

            if (!RegistrationHelper.IsValid(UnformattedVehicleReg))
            {
                // Attempt to derive input error-handling        
                var suggestions = RegistrationHelper.GetSuggestions(UnformattedVehicleReg);

                if (suggestions.Count == 0) // No suggestions to offer user
                {
                    if (isANPRSearch)
                    {
                        // Puts a not-found model into Vdm so that the ANPR popup shows the plate
                        // as read, with placeholder make and model.
                        Vdm.Success = false;
                        Vdm.VehicleDetails = new VehicleDetails
                        {
                            Make = Constants.VEHICLE_NOT_FOUND,
                            Model = "-",
                            Registration = UnformattedVehicleReg
                        };
                        await DisplayANPRPopup();
                    }
                    else
                    {
                        await DisplayAlertPopup(INVALID_REGISTRATION_TITLE, COMMON_FORMATTING_MESSAGE, "OK");
                    }
                    return false;
                }
                else if (suggestions.Count == 1) // We have 1 suggestion to offer
                {
                    if (isANPRSearch)
                    {
                        UnformattedVehicleReg = suggestions[0].SuggestedReg;
                        return true;
                    }

                    // The confirm button carries the suggestion, so accepting rewrites the
                    // registration and the caller searches with it.
                    if (await DisplayAlertPopup(INVALID_REGISTRATION_TITLE, UnformattedVehicleReg + " is not a valid UK registration" +
                        "\n\nDo you want to change\n\n" + UnformattedVehicleReg + " to\n" + suggestions[0].SuggestedReg,
                        "Search " + suggestions[0].SuggestedReg, "Cancel"))
                    {
                        UnformattedVehicleReg = suggestions[0].SuggestedReg;
                        return true;
                    }
                    return false;
                }
                else if (suggestions.Count <= MAXIMUM_REGISTRATION_AUTO_FIX_SEARCHES) // We have x suggestions to offer
                {
                    // For ANPR the popup opens straight away without asking, and the spinner left
                    // from the analysis is dismissed afterwards.
                    if (isANPRSearch)
                    {
                        var popup = new RegistrationResolverPopup(this, suggestions, true);
                        await Utility.DisplayPopup(popup, typeof(RegistrationResolverPopup), nameof(RegistrationResolverPopup), async () =>
                        {
                            await PopupNavigation.Instance.PushAsync(popup, false);
                        });

                        hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner));
                        return false;
                    }

                    // For example, 4 suggestions give a button reading "View 4 alternatives";
                    // Cancel returns false with no popup.
                    if (await DisplayAlertPopup(INVALID_REGISTRATION_TITLE, UnformattedVehicleReg + " is not a valid registration" +
                        "\n\nDo you want to view alternatives?", "View " + suggestions.Count.ToString() + " alternatives", "Cancel"))
                    {
                        var popup = new RegistrationResolverPopup(this, suggestions, false);
                        await Utility.DisplayPopup(popup, typeof(RegistrationResolverPopup), nameof(RegistrationResolverPopup), async () =>
                        {
                            await PopupNavigation.Instance.PushAsync(popup, false);
                        });
                    }
                    return false;
                }
                else // Auto-fix give maximum limit, return false with suitable message
                {
                    if (isANPRSearch)
                    {
                        Vdm.Success = false;
                        Vdm.VehicleDetails = new VehicleDetails
                        {
                            Make = Constants.VEHICLE_NOT_FOUND,
                            Model = "-",
                            Registration = UnformattedVehicleReg
                        };
                        await DisplayANPRPopup();
                        return false;
                    }
                    else
                    {
                        await DisplayAlertPopup(INVALID_REGISTRATION_TITLE, COMMON_FORMATTING_MESSAGE, "OK");
                        return false;
                    }
                }
            }
            // A registration that is already valid passes through unchanged.
            return true;
        }
    }
}
