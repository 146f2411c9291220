/*
 * Holds app-wide values as mutable static fields: server addresses, page links and the query tails
 * joined onto them, feature flags, limits, analytics names, exception summaries, storage keys and
 * notification data keys. Static initialisers run in the order of declaration, which lets
 * BASE_SERVICE_URL and VALID_REGISTRATION_SYNTAX be built from fields declared above them.
 * SynchroniseConstantsWithStartupResponseOrDefaults copies each non-empty page address from the
 * server over its current value. The registration Regex is compiled once, at type initialisation.
 */
using System.Text.RegularExpressions;
using GalveTor.Models.Entities;

namespace GalveTor
{
    /// <summary>
    /// The app's settings, names and keys. Plain static fields: the app overwrites several at
    /// start (BASE_SERVICE_URL, VRM_REGEX_STRING, APP_VERSION, APP_BUILD) and from the startup
    /// response (the DISPLAY_* flags, the threshold, the registration syntax and the URLs).
    /// </summary>
    public static class Constants
    {
        // Server addresses. BASE_SERVICE_URL has no trailing slash: callers append "/rest/...".
        // The stored setting STORAGE_KEY_FOR_BASE_URL, when present, replaces it at start.
        public static string DEFAULT_LIVE_URL = "https://api.galvetor.example";
        /// <summary>
        /// Has the same form as the live address, with no trailing slash, so paths starting with
        /// "/rest/" join onto it the same way.
        /// </summary>
        public static string UAT_BASE_URL = "https://uat-api.galvetor.example";
        /// <summary>
        /// Unlike the two addresses above, this holds a host alone, with no scheme or port, so it
        /// needs both before it can serve as a base for "/rest/" paths.
        /// </summary>
        public static string DEFAULT_DEV_IP = "192.168.1.10";
        /// <summary>
        /// Relies on DEFAULT_LIVE_URL being declared, and so initialised, above this line. Moving
        /// this line above it would leave BASE_SERVICE_URL null.
        /// </summary>
        public static string BASE_SERVICE_URL = DEFAULT_LIVE_URL;

        // Web pages and contact (server copies in StartupResponse.AppUrls)
        public static string VS_EMAIL_ADDRESS = "support@galvetor.example";
        /// <summary>
        /// Each page address from here to POLICE_FORCE_PNC_CODES_URL is overwritten by
        /// SynchroniseConstantsWithStartupResponseOrDefaults, but only when the server sends a
        /// non-empty value for it.
        /// </summary>
        public static string VS_TOS = "https://www.galvetor.example/terms";
        public static string VS_PRIVACY = "https://www.galvetor.example/privacy";
        public static string VS_LEGAL = "https://www.galvetor.example/legal";
        public static string VS_SALVAGE_CHECK_DETAILS = "https://www.galvetor.example/salvage-check";
        public static string VS_THEORY_TEST = "https://www.galvetor.example/theory-test";
        public static string VS_SHARE_APP = "https://www.galvetor.example/app";
        /// <summary>
        /// The query value here begins with the same package-style prefix as
        /// GALVETOR_IN_APP_PREMIUM_SKU.
        /// </summary>
        public static string VS_GOOGLE_PLAY = "https://play.google.example/store/apps/details?id=com.getgalvetor.galvetor";
        public static string VS_FACEBOOK = "https://www.facebook.example/galvetor";
        public static string VS_TWITTER = "https://twitter.example/galvetor";
        public static string VS_INSTAGRAM = "https://www.instagram.example/galvetor";
        // Share links: page + registration + share suffix
        public static string VS_INITIAL_REPORT_SEARCH = "https://www.galvetor.example/search/";
        public static string VS_INITIAL_REPORT_GARAGE = "https://www.galvetor.example/garage/";
        /// <summary>
        /// Each share suffix begins with "?" because it opens the query string after the path.
        /// </summary>
        public static string VS_VEHICLE_SHARE = "?utm_source=app&utm_medium=share&utm_content=vehicle";
        public static string VS_MOT_SHARE = "?utm_source=app&utm_medium=share&utm_content=mot";
        public static string VS_GARAGE_SHARE = "?utm_source=app&utm_medium=share&utm_content=garage";
        public static string VS_ARCHIVE_SHARE = "?utm_source=app&utm_medium=share&utm_content=archive";
        // Report link: page + registration + "&date=..." + share suffix
        public static string VS_VEHICLE_CHECK = "https://www.galvetor.example/vehicle-check?reg=";
        /// <summary>
        /// Begins with "&amp;" rather than "?" because VS_VEHICLE_CHECK has already opened the
        /// query with reg and the date parameter follows it.
        /// </summary>
        public static string VS_REPORT_SHARE = "&utm_source=app&utm_medium=share&utm_content=report";
        // Partner pages. TEMPCOVER is followed by the registration; the member referral carries
        // the "2469" that InsuranceQuotePage.GoToConfused looks for, the guest one must not.
        public static string TEMPCOVER = "https://www.tempcover.example/quote?reg=";
        /// <summary>
        /// Because these two are replaced from the startup response, a server value for the member
        /// link has to keep the marker that InsuranceQuotePage.GoToConfused checks for.
        /// </summary>
        public static string CONFUSED_USER_REFERRAL = "https://www.confused.example/car-insurance?affiliate=2469";
        public static string CONFUSED_GUEST_REFERRAL = "https://www.confused.example/car-insurance";
        /// <summary>
        /// The three AF_ addresses end with "/", so anything appended goes straight into the path.
        /// </summary>
        public static string AF_WBAC_URL = "https://www.webuyanycar.example/";
        public static string AF_WCFMC_URL = "https://www.whocanfixmycar.example/";
        public static string AF_OPIE_URL = "https://www.opieoils.example/";
        public static string DVSA_MOT_HISTORY = "https://www.check-mot-history.example/";
        public static string ASK_MID = "https://www.askmid.example/";
        public static string DVLA_CONTACT = "https://www.dvla-contact.example/";
        public static string DVLA_REPORT_VEHICLE_NO_TAX = "https://www.report-untaxed-vehicle.example/";
        public static string DVLA_REPORT_VEHICLE_NO_MOT = "https://www.report-vehicle-no-mot.example/";
        public static string POLICE_FORCE_PNC_CODES_URL = "https://www.police-force-codes.example/";

        // Licence key (a placeholder: the real key is not part of the source)
        public static string SFKEY = "YOUR_SYNCFUSION_LICENSE_KEY";

        // UK registration syntax, matched against the registration upper-cased with everything
        // but A-Z and 0-9 removed: current (AB12CDE), prefix (A123BCD), suffix (ABC123D),
        // dateless (1-3 letters and 1-4 digits either way round) and Northern Ireland (ABZ1234).
        // The server may replace it (StartupResponse.VrmRegex, stored under STORAGE_KEY_FOR_VRM_REGEX).
        public static string VRM_REGEX_STRING = "^(?:[A-Z]{2}[0-9]{2}[A-Z]{3}|[A-Z][1-9][0-9]{0,2}[A-Z]{3}|[A-Z]{3}[1-9][0-9]{0,2}[A-Z]|[A-Z]{1,3}[1-9][0-9]{0,3}|[1-9][0-9]{0,3}[A-Z]{1,3}|[A-Z]?(?:I[A-Z]|[A-Z]Z)[1-9][0-9]{0,3})$";
        /// <summary>
        /// Built once from VRM_REGEX_STRING when the type is initialised, so that field has to be
        /// declared above this line. Assigning a new pattern string later does not change this
        /// Regex, so a new Regex must be assigned here as well. An invalid pattern makes the
        /// constructor throw, which during type initialisation surfaces as a
        /// TypeInitializationException on first use of Constants.
        /// </summary>
        public static Regex VALID_REGISTRATION_SYNTAX = new Regex(VRM_REGEX_STRING);

        // Features the startup response switches on or off
        public static bool DISPLAY_CONFUSED = false;
        public static bool DISPLAY_SALVAGE = false;
        public static bool DISPLAY_DETAILED_VEHICLE_SPEC = false;
        public static bool DISPLAY_FREE_POLICE_STOLEN_CHECK = false;

        // App and platform
        public static string APP_VERSION = string.Empty;
        public static string APP_BUILD = string.Empty;
        public static string GALVETOR = "GalveTor";
        public static string BTN_TEXT_OK = "OK";
        public static string OS_ANDROID = "Android";
        public static string OS_IOS = "iOS";
        public static string NOTIFICATION_TITLE = "GalveTor";
        public static string VEHICLE_NOT_FOUND = "Vehicle Not Found";
        public static string ServerConnectionError = "Unable to connect to GalveTor. Please check your internet connection and try again.";
        public static string INFO_TO_PREM_DETAILS_PAGE_ACTION_SOURCE = "Info Page Premium Header";
        public static string GALVETOR_IN_APP_PREMIUM_SKU = "com.getgalvetor.galvetor.premium";
        /// <summary>
        /// A custom .NET format string. The quoted T and Z are literal text, so the Z is written
        /// whether or not the DateTime is in UTC. fff gives three-digit milliseconds and HH gives
        /// the 24-hour hour.
        /// </summary>
        public static string UTC_DATE_TIME_FORMAT_WITH_MILLI = "yyyy-MM-dd'T'HH:mm:ss.fff'Z'";

        // Messages the server sends for a purchase it cannot complete yet
        public static string SERVER_RESPONSE_MSG_PURCHASE_PENDING = "Purchase pending";
        public static string SERVER_RESPONSE_MSG_PURCHASE_SIGNATURE_FAILED = "Purchase signature verification failed";

        // Limits
        public static int MAXIMUM_REG_CHARS = 7;
        public static int MINIMUM_PASSWORD_CHARS = 8;
        public static int MAXIMUM_PASSWORD_CHARS = 64;
        public static int MAXIMUM_EMAIL_CHARS = 254;
        public static int MAXIMUM_POSTCODE_CHARS = 7;
        /// <summary>
        /// The garage sizes form three tiers, 3, 50 and 100. A multiplier of 1 leaves unchanged any
        /// limit it scales.
        /// </summary>
        public static int LEGACY_NON_PREMIUM_MAX_GARAGE_SIZE = 3;
        public static int LEGACY_PREMIUM_MAX_GARAGE_SIZE = 50;
        public static int PREMIUM_LIFETIME_AND_SUB_MAX_GARAGE_SIZE = 100;
        public static int GARAGE_LIMIT_PURCHASE_MULTIPLIER = 1;
        /// <summary>
        /// Stored as a double in seconds. The startup response may overwrite it, per the summary
        /// above.
        /// </summary>
        public static double VEHICLE_UPDATE_THRESHOLD_IN_SECONDS = 60;
        public static int DEFAULT_MAX_IMAGE_SIZE = 1024;
        public static int DEFAULT_COMPRESSION = 80;
        /// <summary>
        /// A rounded factor: 100 miles times 1.6 gives 160 kilometres.
        /// </summary>
        public static double MILES_TO_KMS = 1.6;

        // HTTP cache of the app-start request
        public static string HTTP_CACHE_NAME = "http-cache";
        public static string HTTP_CACHE_REQUEST_APP_START = "app-start";
        public static double HTTP_CACHE_TTL_SECONDS = 60;

        // Analytics event names (and event data keys)
        public static string ANALYTIC_EVENT_ADD_TO_SEARCH_HISTORY_PROBLEM_VDM_NULL = "Add To Search History Problem VDM Null";
        public static string ANALYTIC_EVENT_ANPR_POPUP = "ANPR Popup";
        public static string ANALYTIC_EVENT_APP_START = "App Start";
        public static string ANALYTIC_EVENT_ARCHIVE_ACTION = "Archive Action";
        public static string ANALYTIC_EVENT_ARCHIVE_PHOTO = "Archive Photo";
        public static string ANALYTIC_EVENT_BOOK_MOT_SERVICE = "Book MOT Service";
        public static string ANALYTIC_EVENT_CONFUSED_GUEST_GUIDE_PRICE = "Confused Guest Guide Price";
        public static string ANALYTIC_EVENT_CONFUSED_MEMBER_QUICK_QUOTE = "Confused Member Quick Quote";
        public static string ANALYTIC_EVENT_CONFUSED_VISIT_SITE = "Confused Visit Site";
        public static string ANALYTIC_EVENT_CONVERSION_TIME = "Conversion Time";
        public static string ANALYTIC_EVENT_DATA_KEY_PAGE = "Page";
        public static string ANALYTIC_EVENT_DATA_KEY_WHAT = "What";
        public static string ANALYTIC_EVENT_DETAILED_SPEC_RESTORE = "Detailed Spec Restore";
        public static string ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS = "Display Premium Details";
        public static string ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_DVS_DISCOUNT = "Display Premium Details DVS Discount";
        public static string ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_GARAGE_ADD_IMAGE = "Display Premium Details Garage Add Image";
        public static string ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_GARAGE_DRAG_DROP = "Display Premium Details Garage Drag Drop";
        public static string ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_GARAGE_MENU_ARCHIVE = "Display Premium Details Garage Menu Archive";
        public static string ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_GARAGE_MENU_REMINDERS = "Display Premium Details Garage Menu Reminders";
        public static string ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_GARAGE_MENU_SORT = "Display Premium Details Garage Menu Sort";
        public static string ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_GARAGE_MENU_STATS = "Display Premium Details Garage Menu Stats";
        public static string ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_GARAGE_SIZE = "Display Premium Details Garage Size";
        public static string ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_GARAGE_SWIPE_ARCHIVE = "Display Premium Details Garage Swipe Archive";
        public static string ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_GARAGE_SWIPE_NICKNAME = "Display Premium Details Garage Swipe Nickname";
        public static string ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_GARAGE_SWIPE_NOTES = "Display Premium Details Garage Swipe Notes";
        public static string ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_GARAGE_SWIPE_PLATE_XFER = "Display Premium Details Garage Swipe Plate Transfer";
        public static string ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_GARAGE_VIEW_PREMIUM = "Display Premium Details Garage View Premium";
        public static string ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_LIMIT_ANPR = "Display Premium Details Limit ANPR";
        public static string ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_LIMIT_SEARCH = "Display Premium Details Limit Search";
        public static string ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_NOTES_CALL = "Display Premium Details Notes Call";
        public static string ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_NOTES_DATE_MOT = "Display Premium Details Notes Date MOT";
        public static string ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_NOTES_DATE_TAX = "Display Premium Details Notes Date Tax";
        public static string ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_NOTES_IMAGE = "Display Premium Details Notes Image";
        public static string ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_NOTES_PAGE = "Display Premium Details Notes Page";
        public static string ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_NOTES_PCP = "Display Premium Details Notes PCP";
        public static string ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_NOTES_TAPPED_EDIT = "Display Premium Details Notes Tapped Edit";
        public static string ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_NOTES_VIEW_PREMIUM = "Display Premium Details Notes View Premium";
        public static string ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_NTOES_TAPPED_FINANCE_EDIT = "Display Premium Details Notes Tapped Finance Edit";
        public static string ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_PNC = "Display Premium Details PNC";
        public static string ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_PROFILE_BACKUP = "Display Premium Details Profile Backup";
        public static string ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_PROFILE_VIEW_PREMIUM = "Display Premium Details Profile View Premium";
        public static string ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_RELEASE_HISTORY = "Display Premium Details Release History";
        public static string ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_VEHICLE_CHECK_DISCOUNT = "Display Premium Details Vehicle Check Discount";
        public static string ANALYTIC_EVENT_DVSA_VEHICLE_UPDATED_NOTIFICATION = "DVSA Vehicle Updated Notification";
        public static string ANALYTIC_EVENT_GARAGE_ACTION = "Garage Action";
        public static string ANALYTIC_EVENT_GARAGE_BACKED_UP = "Garage Backed Up";
        public static string ANALYTIC_EVENT_GARAGE_PHOTO = "Garage Photo";
        public static string ANALYTIC_EVENT_GARAGE_PLATE_TRANSFER = "Garage Plate Transfer";
        public static string ANALYTIC_EVENT_GARAGE_REMINDERS_DUE_CLICKED = "Garage Reminders Due Clicked";
        public static string ANALYTIC_EVENT_GARAGE_SETTING_CHANGED = "Garage Setting Changed";
        public static string ANALYTIC_EVENT_GARAGE_STATS_CLICKED = "Garage Stats Clicked";
        public static string ANALYTIC_EVENT_GARAGE_VIEW_ARCHIVED_VEHICLES_CLICKED = "Garage View Archived Vehicles Clicked";
        public static string ANALYTIC_EVENT_INFO_PAGE_ACTION = "Info Page Action";
        public static string ANALYTIC_EVENT_MOT_DETAILS_PAGE_ACTION = "MOT Details Page Action";
        public static string ANALYTIC_EVENT_NETWORK_ERROR = "Network Error";
        public static string ANALYTIC_EVENT_NETWORK_ERROR_RATE = "Network Error Rate";
        public static string ANALYTIC_EVENT_NETWORK_JITTER = "Network Jitter";
        public static string ANALYTIC_EVENT_NETWORK_LATENCY = "Network Latency";
        public static string ANALYTIC_EVENT_NOTES_CALL_PROVIDER = "Notes Call Provider";
        public static string ANALYTIC_EVENT_NOTES_CLEAR = "Notes Clear";
        public static string ANALYTIC_EVENT_NOTES_OPEN_LEASE_MILEAGE_TRACKER_PAGE = "Notes Open Lease Mileage Tracker Page";
        public static string ANALYTIC_EVENT_NOTES_PAGE_DATE_SET = "Notes Page Date Set";
        public static string ANALYTIC_EVENT_NOTES_PHOTO = "Notes Photo";
        public static string ANALYTIC_EVENT_NOTES_VISIT_URL = "Notes Visit URL";
        public static string ANALYTIC_EVENT_PATCH_GARAGE_DATA = "Patch Garage Data";
        public static string ANALYTIC_EVENT_PAYMENT_PENDING = "Payment Pending";
        public static string ANALYTIC_EVENT_POPUP_ACTION = "Popup Action";
        public static string ANALYTIC_EVENT_POPUP_MENU_PRODUCTS_AND_SERVICES_USEFUL_LINKS = "Popup Menu Products And Services Useful Links";
        public static string ANALYTIC_EVENT_PRODUCTS_AND_SERVICES_USEFUL_LINKS = "Products And Services Useful Links";
        public static string ANALYTIC_EVENT_PROFILE_BACKUP_GARAGE_CLICKED = "Profile Backup Garage Clicked";
        public static string ANALYTIC_EVENT_PROFILE_DELETE_ACCOUNT = "Profile Delete Account";
        public static string ANALYTIC_EVENT_PROFILE_PRIVACY_CHANGE = "Profile Privacy Change";
        public static string ANALYTIC_EVENT_PROFILE_RESTORE_GARAGE_CLICKED = "Profile Restore Garage Clicked";
        public static string ANALYTIC_EVENT_PROFILE_SIGN_UP = "Profile Sign Up";
        public static string ANALYTIC_EVENT_PROFILE_USER_LOGIN = "Profile User Login";
        public static string ANALYTIC_EVENT_PROFILE_USER_LOGOUT = "Profile User Logout";
        public static string ANALYTIC_EVENT_PROFILE_USER_RESET_PASSWORD = "Profile User Reset Password";
        public static string ANALYTIC_EVENT_PROFILE_VIEWED_PRIVACY_SETTINGS = "Profile Viewed Privacy Settings";
        public static string ANALYTIC_EVENT_PROFILE_VIEWED_URL = "Profile Viewed URL";
        public static string ANALYTIC_EVENT_PURCHASE_PREMIUM = "Purchase Premium";
        public static string ANALYTIC_EVENT_REGISTRATION_PLATE_TOGGLED = "Registration Plate Toggled";
        public static string ANALYTIC_EVENT_REGISTRATION_RESOLVER_DISPLAYED = "Registration Resolver Displayed";
        public static string ANALYTIC_EVENT_REGISTRATION_SELECTED = "Registration Selected";
        public static string ANALYTIC_EVENT_RESTORE_PREMIUM_CLICKED = "Restore Premium Clicked";
        public static string ANALYTIC_EVENT_SEARCH_HISTORY = "Search History";
        public static string ANALYTIC_EVENT_SEARCH_HISTORY_SHARED = "Search History Shared";
        public static string ANALYTIC_EVENT_SHOW_PAGE = "Show Page";
        public static string ANALYTIC_EVENT_SHOW_POPUP = "Show Popup";
        public static string ANALYTIC_EVENT_VEHICLE_CHECK_ACTION = "Vehicle Check Action";
        public static string ANALYTIC_EVENT_VEHICLE_CHECK_RESTORE = "Vehicle Check Restore";
        public static string ANALYTIC_EVENT_VEHICLE_DETAILS_PAGE_ACTION = "Vehicle Details Page Action";
        public static string ANALYTIC_EVENT_VEHICLE_NOTES_PAGE_ACTION = "Vehicle Notes Page Action";
        public static string ANALYTIC_EVENT_VEHICLE_SEARCH = "Vehicle Search";
        public static string ANALYTIC_EVENT_VIEW_MOT_DETAILS = "View MOT Details";
        public static string ANALYTIC_EVENT_VIEW_MOT_ON_DVSA_WEBSITE = "View MOT On DVSA Website";
        public static string ANALYTIC_EVENT_VIEW_URL = "View URL";
        public static string ANALYTIC_EVEN_NOTES_PAGE_TOGGLE = "Notes Page Toggle";

        // UX analytics, sent to the server as rest/uxanalytic?analytic=NAME (AnalyticsManager matches "anpr" / "confused")
        public static string UX_ANALYTIC_ANPR_CLICKED_ANDROID = "anpr-clicked-android";
        public static string UX_ANALYTIC_ANPR_CLICKED_IOS = "anpr-clicked-ios";
        public static string UX_ANALYTIC_CONFUSED_GET_QUICK_QUOTE_CLICKED = "confused-get-quick-quote-clicked";
        public static string UX_ANALYTIC_CONFUSED_GET_QUICK_QUOTE_OK = "confused-get-quick-quote-ok";
        public static string UX_ANALYTIC_CONFUSED_GUEST_CLICKTHROUGH = "confused-guest-clickthrough";
        public static string UX_ANALYTIC_CONFUSED_GUIDE_PRICE_NON_CAR_CATEGORY_DETECTED = "confused-guide-price-non-car-category-detected";
        public static string UX_ANALYTIC_CONFUSED_MEMBER_CLICKTHROUGH = "confused-member-clickthrough";
        public static string UX_ANALYTIC_CONFUSED_PRESENTED = "confused-presented";
        public static string UX_ANALYTIC_CONFUSED_QUICK_QUOTE_CLICKED = "confused-quick-quote-clicked";
        public static string UX_ANALYTIC_CONFUSED_QUICK_QUOTE_NON_CAR_CATEGORY_DETECTED = "confused-quick-quote-non-car-category-detected";
        public static string UX_ANALYTIC_MIB_INSURANCE_CLICKED = "mib-insurance-clicked";
        public static string UX_ANALYTIC_PREMIUM_PURCHASED = "premium-purchased";
        public static string UX_ANALYTIC_PREMIUM_SUB_YEARLY_PURCHASED = "premium-sub-yearly-purchased";
        public static string UX_ANALYTIC_PRODUCTS_AND_SERVICES_CLICKED = "products-and-services-clicked";

        // Exception summaries for AnalyticsManager.HandleException
        public static string EXCEPTION_ERROR_DISPLAYING_PROGRESS_SPINNER = "Error displaying progress spinner";
        public static string EXCEPTION_GENERAL = "General";
        public static string EXCEPTION_SHOVE = "Shove";
        public static string EXCEPTION_SUMMARY_AUTH_PARSE_ERROR = "Auth parse error";
        public static string EXCEPTION_SUMMARY_AVG_MILEAGE_CHART_ERROR = "Average mileage chart error";
        public static string EXCEPTION_SUMMARY_CALRIRA_INIT_ERROR = "Calrira init error";
        public static string EXCEPTION_SUMMARY_CANT_DELETE_FILE = "Can't delete file";
        public static string EXCEPTION_SUMMARY_CANT_LOAD_MARKETING_PREFERENCES = "Can't load marketing preferences";
        public static string EXCEPTION_SUMMARY_CANT_PREPARE_OPTIONS_MENU = "Can't prepare options menu";
        public static string EXCEPTION_SUMMARY_CANT_PURCHASE_SKU = "Can't purchase SKU";
        public static string EXCEPTION_SUMMARY_CANT_RESTORE_SKU = "Can't restore SKU";
        public static string EXCEPTION_SUMMARY_DETERMINING_VED_BAND = "Determining VED band";
        public static string EXCEPTION_SUMMARY_ERROR_DISPLAYING_TOAST = "Error displaying toast";
        public static string EXCEPTION_SUMMARY_ERROR_SEARCHING = "Error searching";
        public static string EXCEPTION_SUMMARY_FAILED_TO_SEND_EMAIL = "Failed to send email";
        public static string EXCEPTION_SUMMARY_FIXING_PHOTO_PATHS = "Fixing photo paths";
        public static string EXCEPTION_SUMMARY_GARAGE_ON_APPEARING = "Garage on appearing";
        public static string EXCEPTION_SUMMARY_HOME_PAGE_ON_APPEARING = "Home page on appearing";
        public static string EXCEPTION_SUMMARY_ISSUE_LOADING_GARAGE = "Issue loading garage";
        public static string EXCEPTION_SUMMARY_IS_VEHICLE_CHECKED_ISSUE = "Is vehicle checked issue";
        public static string EXCEPTION_SUMMARY_IS_VEHICLE_SALVAGE_CHECKED_ISSUE = "Is vehicle salvage checked issue";
        public static string EXCEPTION_SUMMARY_NAVIGATION = "Navigation";
        public static string EXCEPTION_SUMMARY_ON_APP_RESUME = "On app resume";
        public static string EXCEPTION_SUMMARY_PROBLEM_ADDING_TO_SEARCH_HISTORY = "Problem adding to search history";
        public static string EXCEPTION_SUMMARY_PROBLEM_CALCULATING_RATE = "Problem calculating rate";
        public static string EXCEPTION_SUMMARY_PROBLEM_CALCULATING_TAX_STATUS = "Problem calculating tax status";
        public static string EXCEPTION_SUMMARY_PROBLEM_CLEARING_SEARCH_HISTORY_SELECTIONS = "Problem clearing search history selections";
        public static string EXCEPTION_SUMMARY_PROBLEM_EXPORTING_SEARCH_HISTORY = "Problem exporting search history";
        public static string EXCEPTION_SUMMARY_PROBLEM_LOADING_APP_REVIEW_REQUEST_DATA = "Problem loading app review request data";
        public static string EXCEPTION_SUMMARY_PROBLEM_LOADING_CUSTOM_POP_UP = "Problem loading custom pop up";
        public static string EXCEPTION_SUMMARY_PROBLEM_LOADING_SEARCH_HISTORY = "Problem loading search history";
        public static string EXCEPTION_SUMMARY_PROBLEM_MERGING_PVD = "Problem merging PVD";
        public static string EXCEPTION_SUMMARY_PROBLEM_SAVING_SEARCH_HISTORY = "Problem saving search history";
        public static string EXCEPTION_SUMMARY_PROBLEM_SETTING_TEST_NOTIFICATION = "Problem setting test notification";
        public static string EXCEPTION_SUMMARY_REGISTRATION_RESOLVER = "Registration resolver";
        public static string EXCEPTION_SUMMARY_SERVICES_IMAGE_PLACEHOLDER_CLICKED_ = "Services image placeholder clicked";
        public static string EXCEPTION_SUMMARY_TOGGLE_IN_GARAGE_ERROR = "Toggle in garage error";
        public static string EXCEPTION_SUMMARY_UNABLE_TO_LOAD_USER_SETTINGS = "Unable to load user settings";
        public static string EXCEPTION_SUMMARY_VEHICLE_DETAILS_PAGE_REQUEST_REVIEW_ERROR = "Vehicle details page request review error";
        public static string EXCEPTION_SUMMARY_VIEW_URL = "View URL";

        // Local storage keys
        public static string LAST_GARAGE_REFRESH = "last-garage-refresh";
        public static string STORAGE_KEY_APPSTART_PREM_REVOKED_REASON = "appstart-prem-revoked-reason";
        public static string STORAGE_KEY_FIRST_BOOT_COMPLETED_TIME_IN_MS_STORED_AS_STRING = "first-boot-completed-time-in-ms-stored-as-string";
        public static string STORAGE_KEY_FIRST_LAUNCHED_TIME_IN_DOTNET_TICKS_EPOCH_MS_STORED_AS_STRING = "first-launched-time-in-dotnet-ticks-epoch-ms-stored-as-string";
        public static string STORAGE_KEY_FIRST_TO_X_PREFIX = "first-to-x-";
        public static string STORAGE_KEY_FOR_APP_REVIEW_REQUEST_DATA = "app-review-request-data";
        public static string STORAGE_KEY_FOR_APP_VERSION = "app-version";
        public static string STORAGE_KEY_FOR_AUTH_RESPONSE = "auth-response";
        public static string STORAGE_KEY_FOR_BASE_URL = "base-url";
        public static string STORAGE_KEY_FOR_BATTERY_SAVINGS_DISCLAIMER_AGREED = "battery-savings-disclaimer-agreed";
        public static string STORAGE_KEY_FOR_CONFUSED_PUSH_EVENTS = "confused-push-events";
        public static string STORAGE_KEY_FOR_GARAGE = "garage";
        public static string STORAGE_KEY_FOR_LAST_BACKUP_HASH = "last-backup-hash";
        public static string STORAGE_KEY_FOR_LAST_BACKUP_TIME = "last-backup-time";
        public static string STORAGE_KEY_FOR_LAST_GARAGE_SAVE_TIME = "last-garage-save-time";
        public static string STORAGE_KEY_FOR_LAST_IAP_VRM = "last-iap-vrm";
        public static string STORAGE_KEY_FOR_MARKETING_PREFS_SET = "marketing-prefs-set";
        public static string STORAGE_KEY_FOR_PREMIUM_IAP_OWNED_BOOL = "premium-iap-owned-bool";
        public static string STORAGE_KEY_FOR_PREMIUM_RECEIPT_OR_TOKEN = "premium-receipt-or-token";
        public static string STORAGE_KEY_FOR_PREMIUM_VERIFIED_WITH_CALRIRA = "premium-verified-with-calrira";
        public static string STORAGE_KEY_FOR_PUSH_PERM_REQUESTED = "push-perm-requested";
        public static string STORAGE_KEY_FOR_REVIEW_MARKETING_PREFS_SET = "review-marketing-prefs-set";
        public static string STORAGE_KEY_FOR_SEARCH_HISTORY = "search-history";
        public static string STORAGE_KEY_FOR_SUMMARY_GARAGE_STATS = "summary-garage-stats";
        public static string STORAGE_KEY_FOR_USER_SETTINGS = "user-settings";
        public static string STORAGE_KEY_FOR_VRM_REGEX = "vrm-regex";
        public static string STORAGE_KEY_HANDLED_FIRST_BOOT_COMPLETED = "handled-first-boot-completed";
        public static string STORAGE_KEY_INSTALL_ID = "install-id";
        public static string STORAGE_KEY_PREVENT_CLEAR_LOGS = "prevent-clear-logs";

        // Keys of a local notification's custom data (PushManager, 003 AndroidIntentHelper)
        public static string NOTIFICATION_KEY_ISO_DATE = "isoDate";
        public static string NOTIFICATION_KEY_TYPE = "notificationType";
        public static string NOTIFICATION_KEY_VRM = "vrm";

        /// <summary>
        /// Takes the page addresses from a startup response; an address the response leaves out
        /// keeps its current value (the default above unless an earlier response changed it).
        /// </summary>
        public static void SynchroniseConstantsWithStartupResponseOrDefaults(StartupResponse startupResponse)
        {
            // A null response and a response with no AppUrls both give null here.
            AppUrls urls = startupResponse?.AppUrls;
            if (urls == null)
            {
                // Returning early leaves every address exactly as it was.
                return;
            }
            // Each line passes the current value as the fallback, so a field the server leaves
            // null or empty keeps whatever it held before this call.
            VS_TOS = UrlOrDefault(urls.VsTos, VS_TOS);
            VS_PRIVACY = UrlOrDefault(urls.VsPrivacy, VS_PRIVACY);
            VS_LEGAL = UrlOrDefault(urls.VsLegal, VS_LEGAL);
            VS_SALVAGE_CHECK_DETAILS = UrlOrDefault(urls.VsSalvageCheckDetails, VS_SALVAGE_CHECK_DETAILS);
            VS_THEORY_TEST = UrlOrDefault(urls.VsTheoryTest, VS_THEORY_TEST);
            VS_SHARE_APP = UrlOrDefault(urls.VsShareApp, VS_SHARE_APP);
            VS_GOOGLE_PLAY = UrlOrDefault(urls.VsGooglePlay, VS_GOOGLE_PLAY);
            VS_FACEBOOK = UrlOrDefault(urls.VsFacebook, VS_FACEBOOK);
            VS_TWITTER = UrlOrDefault(urls.VsTwitter, VS_TWITTER);
            VS_INSTAGRAM = UrlOrDefault(urls.VsInstagram, VS_INSTAGRAM);
            // The two report pages take the server's V2 fields, not fields named like the
            // constants.
            VS_INITIAL_REPORT_SEARCH = UrlOrDefault(urls.VsInitialReportSearchV2, VS_INITIAL_REPORT_SEARCH);
            VS_INITIAL_REPORT_GARAGE = UrlOrDefault(urls.VsInitialReportGarageV2, VS_INITIAL_REPORT_GARAGE);
            // The share suffixes are replaced too, so a server value has to keep its leading "?"
            // or "&" for the joins described above to still form a valid query.
            VS_VEHICLE_SHARE = UrlOrDefault(urls.VsVehicleShare, VS_VEHICLE_SHARE);
            VS_MOT_SHARE = UrlOrDefault(urls.VsMotShare, VS_MOT_SHARE);
            VS_GARAGE_SHARE = UrlOrDefault(urls.VsGarageShare, VS_GARAGE_SHARE);
            VS_ARCHIVE_SHARE = UrlOrDefault(urls.VsArchiveShare, VS_ARCHIVE_SHARE);
            VS_VEHICLE_CHECK = UrlOrDefault(urls.VsVehicleCheck, VS_VEHICLE_CHECK);
            VS_REPORT_SHARE = UrlOrDefault(urls.VsReportShare, VS_REPORT_SHARE);
            TEMPCOVER = UrlOrDefault(urls.Tempcover, TEMPCOVER);
            CONFUSED_USER_REFERRAL = UrlOrDefault(urls.ConfusedUserReferral, CONFUSED_USER_REFERRAL);
            CONFUSED_GUEST_REFERRAL = UrlOrDefault(urls.ConfusedGuestReferral, CONFUSED_GUEST_REFERRAL);
            AF_WBAC_URL = UrlOrDefault(urls.AfWbac, AF_WBAC_URL);
            AF_WCFMC_URL = UrlOrDefault(urls.AfWcfmc, AF_WCFMC_URL);
            AF_OPIE_URL = UrlOrDefault(urls.AfOpie, AF_OPIE_URL);
            DVSA_MOT_HISTORY = UrlOrDefault(urls.DvsaMotHistory, DVSA_MOT_HISTORY);
            ASK_MID = UrlOrDefault(urls.AskMid, ASK_MID);
            DVLA_CONTACT = UrlOrDefault(urls.DvlaContact, DVLA_CONTACT);
            DVLA_REPORT_VEHICLE_NO_TAX = UrlOrDefault(urls.DvlaReportNoTax, DVLA_REPORT_VEHICLE_NO_TAX);
            DVLA_REPORT_VEHICLE_NO_MOT = UrlOrDefault(urls.DvlaReportNoMot, DVLA_REPORT_VEHICLE_NO_MOT);
            // The server field PolicePncCodesWiki feeds POLICE_FORCE_PNC_CODES_URL.
            POLICE_FORCE_PNC_CODES_URL = UrlOrDefault(urls.PolicePncCodesWiki, POLICE_FORCE_PNC_CODES_URL);
        }

        private static string UrlOrDefault(string serverUrl, string currentUrl)
        {
            // Only null and "" fall back. A value of only spaces, such as " ", is not empty, so it
            // replaces the current address.
            return string.IsNullOrEmpty(serverUrl) ? currentUrl : serverUrl;
        }
    }
}
