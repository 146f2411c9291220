/*
 * Sets up and runs the Xamarin.Forms application. The constructor fixes the culture, restores the
 * service URL and registration regex from local storage, and derives the build and version
 * strings. It then starts the singleton services, records an install id, and detects first use or
 * a version change. After that it builds the static page set and shows the navigation page. Later
 * navigation is driven by ShowPageEvent messages from the hub, which push the garage page or the
 * tabbed vehicle page onto one shared NavigationPage. The lifecycle overrides keep IsAppVisible in
 * step with sleep and resume.
 */
using System;
using System.CodeDom.Compiler;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Ninject;
using Plugin.CrossShovePlugin;
using PubSub;
using Syncfusion.Licensing;
using GalveTor.Services;
using GalveTor.Services.InternetConnectivity;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveTor
{
    public partial class GalveTorApp : Xamarin.Forms.Application
    {
        /// <summary>
        /// Root page that MainPage is set to; every push in HandleShowPageEvent goes onto this
        /// stack.
        /// </summary>
        private static NavigationPage navPage;
        public static HomePage homePage;
        private static GaragePage garagePage;
        private static VehicleNotesPage vehicleNotesPage;
        private static MotHistoryPage motHistoryPage;
        private static MileageDataPage mileageDataPage;
        private static VehicleCheckPage vehicleCheckPage;
        private static VehicleDetailsPage vehicleDetailsPage;
        /// <summary>
        /// Unlike the other pages, LoadPages builds this one anew on each call rather than reusing
        /// an existing instance.
        /// </summary>
        private static MainTabbedPage mainTabbedPage;
        public static bool IsAppPageSet = false;
        public readonly Hub hub = Hub.Default;
        public static bool IsAppVisible = false;
        /// <summary>
        /// OnResume increments this and OnSleep compares it against a snapshot, so a slow save on
        /// sleep cannot hide the app after a later resume.
        /// </summary>
        private static int resumeCount = 0;
        public static bool IsFirstUse = false;
        public static bool IsNewAppVersion = false;
        public static bool SuppressRestoreMessages = false;
        public static bool IsGarageLoaded = false;
        private readonly IFeatureService featureService;
        private readonly ILocalStorageService localStorageService;
        private readonly AuthService authService;
        private readonly BackupService backupService;
        private readonly SimpleService simpleService;

        protected static readonly Object _this = typeof(GalveTorApp);


        /// <summary>
        /// The HomePage case only sets MainPage back to navPage and pops nothing; the other cases
        /// push a page first. A page value matched by no case leaves newPage null, so MainPage
        /// stays unchanged, and IsAppPageSet is still set at the end.
        /// </summary>
        private async void HandleShowPageEvent(ShowPageEvent showPageEvent)
        {
            AnalyticsManager.RegisterEvent(
                this, Constants.ANALYTIC_EVENT_SHOW_PAGE, new System.Collections.Generic.Dictionary <string, string>
                    {
                        { "Page", showPageEvent.Page.ToString() },
                        { "Tab", showPageEvent.TabbedPage.ToString() }
                    });

            Page newPage = null;
            var dismissSpinner = false;
            switch (showPageEvent.Page)
            {
                case ShowPageEvent.PageTypeEnum.HomePage:
                    newPage = navPage;
                    break;
                case ShowPageEvent.PageTypeEnum.GaragePage:

                    await navPage.PushAsync(garagePage);
                    newPage = navPage;
                    break;
                case ShowPageEvent.PageTypeEnum.TabbedViewPage:
                    if (showPageEvent.TabbedPage == ShowPageEvent.TabbedPageTypeEnum.ServicesPage)
                    {
                        // navPage.CurrentPage is still the page on top before the push below, so
                        // the spinner is dismissed only when the notes tab is opened from the
                        // garage or archive page.
                        if (navPage.CurrentPage.Equals(garagePage) || navPage.CurrentPage.GetType().Equals(typeof(ArchivePage)))
                        {
                            dismissSpinner = true;
                        }

                        mainTabbedPage.CurrentPage = vehicleNotesPage;
                    }
                    else if (showPageEvent.TabbedPage == ShowPageEvent.TabbedPageTypeEnum.MileageDataPage)
                    {
                        mainTabbedPage.CurrentPage = mileageDataPage;
                    }
                    else
                    {
                        // For the details tab, the spinner is dismissed when coming from the home,
                        // garage, search history or archive page.
                        if (navPage.CurrentPage.Equals(homePage) || navPage.CurrentPage.Equals(garagePage) || navPage.CurrentPage.GetType().Equals(typeof(SearchHistoryPage)) || navPage.CurrentPage.GetType().Equals(typeof(ArchivePage)))
                        {
                            dismissSpinner = true;
                        }

                        mainTabbedPage.CurrentPage = vehicleDetailsPage;
                    }

                    // The tab is chosen before the push, so the tabbed page first appears on the
                    // selected child.
                    await navPage.PushAsync(mainTabbedPage);
                    newPage = navPage;
                    break;
            }

            if (newPage != null)
            {
                MainPage = newPage;
            }

            if (dismissSpinner)
            {
                // Runs on the thread pool without being awaited; on Android it waits 250 ms before
                // publishing the dismiss event.
                Task.Run(async () =>
                {
                    if (Device.RuntimePlatform.Equals("Android"))
                    {
                        await Task.Delay(250);
                    }

                    hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner));
                });
            }

            IsAppPageSet = true;
        }

        /// <summary>
        /// Takes MainPage, then the top of its navigation stack, then the selected child if that
        /// top page is a TabbedPage. For example, a stack of [homePage, mainTabbedPage] with the
        /// details tab selected returns vehicleDetailsPage. The final cast throws if the page is
        /// not a BaseContentPage.
        /// </summary>
        public static BaseContentPage GetCurrentPage()
        {
            Page page = Current.MainPage;
            if (page?.Navigation != null)
            {
                page = page.Navigation.NavigationStack.Last();
            }

            if (page is TabbedPage)
            {
                page = ((TabbedPage)page).CurrentPage;
            }

            return (BaseContentPage)page;
        }

        public static async Task PopToHomePage()
        {
            if (!(GetCurrentPage() is HomePage))
            {
                // GetCurrentPage is evaluated again on each pass, so the loop stops as soon as a
                // HomePage reaches the top or no page is found.
                while (GetCurrentPage() != null && !(GetCurrentPage() is HomePage))
                {
                    await GetCurrentPage().Navigation.PopAsync(true);
                }
            }
        }

        public GalveTorApp(
            ILocalStorageService _localStorageService,
            IFeatureService _featureService,
            ISimpleLocalNotificationService _localNotificationService,
            string _internalVersionCode,
            AuthService _authService,
            BackupService _backupService,
            SimpleService _simpleService)
        {
            // Threads that have no culture of their own format dates and numbers as en-GB.
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("en-GB");
            TaskScheduler.UnobservedTaskException += SimpleService.HandleUnobservedTaskException;

            featureService = _featureService;
            localStorageService = _localStorageService;
            authService = _authService;
            backupService = _backupService;
            simpleService = _simpleService;

            // Registered before InitializeComponent, so the licence is in place before any XAML
            // content is created.
            SyncfusionLicenseProvider.RegisterLicense(Constants.SFKEY);
            InitializeComponent();

            var storedBaseUrl = localStorageService.getValueAsString(Constants.STORAGE_KEY_FOR_BASE_URL, null);
            // A stored URL overrides the default live URL; if nothing is stored, the default is
            // used.
            Constants.BASE_SERVICE_URL = storedBaseUrl ?? Constants.DEFAULT_LIVE_URL;

            var storedVrmRegex = localStorageService.getValueAsString(Constants.STORAGE_KEY_FOR_VRM_REGEX, null);
            // Without a stored pattern the existing value is kept; the Regex is rebuilt either way
            // so it always matches VRM_REGEX_STRING.
            Constants.VRM_REGEX_STRING = storedVrmRegex ?? Constants.VRM_REGEX_STRING;
            Constants.VALID_REGISTRATION_SYNTAX = new System.Text.RegularExpressions.Regex(Constants.VRM_REGEX_STRING);

            // On iOS the first four characters are dropped, e.g. "ABCD123" becomes "123";
            // Substring throws if the code is shorter than four characters.
            Constants.APP_BUILD = Device.RuntimePlatform.Equals(Device.iOS)
                ? _internalVersionCode.Substring(4)
                : _internalVersionCode;

            Constants.APP_VERSION = Device.RuntimePlatform.Equals(Device.iOS)
                ? global::Version.Plugin.CrossVersion.Current.Version.Remove(6) : global::Version.Plugin.CrossVersion.Current.Version;

            VelmeVikService.Instance.Initalise(localStorageService, featureService, _localNotificationService, simpleService);
            UserSettingsService.Instance.Initalise(localStorageService);
            // Settings are loaded before LoadPages creates the pages below.
            UserSettingsService.Instance.LoadUserSettings();

            var installId = localStorageService.getValueAsString(Constants.STORAGE_KEY_INSTALL_ID, null);
            // An empty stored id is treated the same as a missing one, so an id is generated once
            // and persisted.
            if (string.IsNullOrEmpty(installId))
            {
                installId = Guid.NewGuid().ToString();
                localStorageService.storeString(Constants.STORAGE_KEY_INSTALL_ID, installId);
            }

            Logger.Log(this, "installId=" + installId);

            var storedAppVersion = localStorageService.getValueAsString(Constants.STORAGE_KEY_FOR_APP_VERSION, null);
            Logger.Log(this, "StoredAppVersion=" + storedAppVersion + ", APP_VERSION=" + Constants.APP_VERSION);
            if (storedAppVersion != null)
            {
                // Any difference at all, including a lower version, counts as new; for example
                // "1.2.3" against "1.2.4" gives a non-zero result.
                var result = string.Compare(storedAppVersion, Constants.APP_VERSION);
                if (result != 0)
                {
                    Logger.Log(this, "New app version");
                    SetIsNewVersion();
                    localStorageService.storeString(Constants.STORAGE_KEY_FOR_APP_VERSION, Constants.APP_VERSION);
                }
            }
            else
            {
                // GalveTorApp not previously used
                localStorageService.storeString(
                    Constants.STORAGE_KEY_FOR_APP_VERSION, Constants.APP_VERSION);
                // On first use the version is stored but IsNewAppVersion is left unset.
                IsFirstUse = true;
            }

            // Must run before the default page event below, because that handler reads navPage.
            LoadPages();

            // default...
            HandleShowPageEvent(new ShowPageEvent(ShowPageEvent.PageTypeEnum.HomePage, ShowPageEvent.TabbedPageTypeEnum.NoPage));

            // Subscriptions start only after the default page is shown. The home case has no
            // await, so that call finishes synchronously.
            _ = hub.Subscribe<ShowPageEvent>(this, HandleShowPageEvent);
            _ = hub.Subscribe<NotificationPermissionCheckRequiredEvent>(this, HandleNotificationPermissionCheckRequired);
        }

        private void HandleNotificationPermissionCheckRequired(NotificationPermissionCheckRequiredEvent obj)
        {
            // Registers the device with the push plugin whenever a permission check is requested.
            var currentDevice = CrossShovePlugin.Current;
            currentDevice.RegisterDevice();
        }

        private void LoadPages()
        {
            // Named font sizes on iOS ignore the system accessibility text scaling.
            global::Xamarin.Forms.PlatformConfiguration.iOSSpecific.Application.SetEnableAccessibilityScalingForNamedFontSizes(Current.On<Xamarin.Forms.PlatformConfiguration.iOS>(), false); // ignore system font setting
            // Garage loading is queued on the main thread and not awaited, so the pages below are
            // built before the load finishes.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await VelmeVikService.Instance.LoadGarage();
            });

            // Static fields survive any later construction of the app, so existing pages are
            // reused instead of recreated.
            garagePage = garagePage ?? new GaragePage(localStorageService);
            homePage = homePage ?? new HomePage(localStorageService, authService, backupService);
            navPage = navPage ?? new NavigationPage(homePage);
            // Only the home page hides the navigation bar.
            NavigationPage.SetHasNavigationBar(homePage, false);

            vehicleCheckPage = vehicleCheckPage ?? new VehicleCheckPage(authService);
            vehicleDetailsPage = vehicleDetailsPage ?? new VehicleDetailsPage(vehicleCheckPage, localStorageService, simpleService, authService);
            motHistoryPage = motHistoryPage ?? new MotHistoryPage();
            mileageDataPage = mileageDataPage ?? new MileageDataPage();
            vehicleNotesPage = vehicleNotesPage ?? new VehicleNotesPage();
            mainTabbedPage = new MainTabbedPage();
            mainTabbedPage.Children.Add(vehicleDetailsPage);
            mainTabbedPage.Children.Add(motHistoryPage);
            mainTabbedPage.Children.Add(mileageDataPage);
            mainTabbedPage.Children.Add(vehicleNotesPage);

            // This also fires when HandleShowPageEvent switches to a different tab, so those
            // switches are logged here too.
            mainTabbedPage.CurrentPageChanged += MainTabbedPage_CurrentPageChanged;
        }

        private void MainTabbedPage_CurrentPageChanged(object sender, EventArgs e)
        {
            // The page type name is used as the analytics label.
            var page = mainTabbedPage.CurrentPage.GetType().Name;

            AnalyticsManager.RegisterEvent(
                this, Constants.ANALYTIC_EVENT_SHOW_PAGE, new System.Collections.Generic.Dictionary<string, string>
                {
                        { "Page", page }
                });
        }

        protected override void OnStart()
        {
            Logger.Log(this, "OnStart");
            VelmeVikService.Instance.LastVdm = null;
            IsAppVisible = true;
        }

        protected override async void OnSleep()
        {
            // IsAppVisible turns false only after the garage save completes, unless the app
            // resumed in the meantime.
            var resumeCountAtSleep = resumeCount;
            // The three false flags are passed as they stand; visibility is only updated after the
            // save completes.
            await VelmeVikService.Instance.SaveGarage(false, false, false);
            if (resumeCount == resumeCountAtSleep)
            {
                IsAppVisible = false;
            }
        }

        protected override async void OnResume()
        {
            // Incremented first, so a sleep whose save is still pending sees the change and leaves
            // IsAppVisible true.
            resumeCount++;
            IsAppVisible = true;
#pragma warning disable
            // Failures in the status refresh or the purchase manager are reported to analytics
            // rather than escaping this async void method.
            try
            {
                NetworkStability.Current.RefreshStatus();
                var objectFactory = NinjectKernel.Instance.kernel.Get<IObjectFactory>();
                var purchaseManager = await objectFactory.GetPurchaseManager();
                await purchaseManager.AppResumed();
            }
            catch (Exception e)
            {
                AnalyticsManager.HandleException(Constants.EXCEPTION_SUMMARY_ON_APP_RESUME, this, e, null);
            }
#pragma warning restore
        }

        /// <summary>
        /// A new version also suppresses restore messages.
        /// </summary>
        public static void SetIsNewVersion()
        {
            IsNewAppVersion = true;
            SuppressRestoreMessages = true;
        }

        public static bool GetIsNewVersion()
        {
            return IsNewAppVersion;
        }

        protected override void OnAppLinkRequestReceived(Uri uri)
        {
            // The deep link goes to the notification helper before the base handler runs.
            NotificationHelper.HandleAppLaunchedWithUri(uri, NotificationTypeEnum.DeepLink);
            base.OnAppLinkRequestReceived(uri);
        }
    }
}
