/*
 * Base page class that supplies XAML bindings with vehicle flags computed from the current Vdm,
 * along with helpers for popups, premium checks, support email and startup configuration. Setting
 * Vdm recomputes the electric, motorbike and trike flags and raises change notifications through
 * SetField or SetFieldIgnoreEquals. IsInGarage, IsInArchive, TapTextIsVisible, IsCar and
 * IsLGVorHGV hold no state and are recomputed on every read, so callers must raise
 * OnPropertyChanged for them by name, as HandleToggleVehicleInGarageEvent does. OnAppearing runs
 * the startup request until one succeeds, using the static HasDisplayedStartupMessage, and starts
 * network monitoring for listed page types; OnDisappearing stops it. Services are resolved from
 * the Ninject kernel on each call rather than kept in fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PubSub;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using static Xamarin.Forms.Button;
using Xamarin.Essentials;

using Ninject;
using GalveTor.Services;
using GalveTor.Popups;
using GalveTor.Services.InternetConnectivity;
using GalveTor.Models.Entities;
using GalveTor.Controls;

namespace GalveTor
{
    public class BaseContentPage : ContentPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Hub.Default is a static shared hub, so the toast ProgressEvent published here reaches
        /// subscribers anywhere in the app.
        /// </summary>
        public readonly Hub hub = Hub.Default;
        /// <summary>
        /// Page types that start NetworkStability monitoring on appearing and stop it on
        /// disappearing; they are matched with IsInstanceOfType, so subclasses of these types also
        /// qualify.
        /// </summary>
        private List<Type> networkMonitoringPages = new List<Type> { typeof(VehicleDetailsPage), typeof(VehicleCheckPage), typeof(PremiumUpgradePage) };
        private const int SCROLL_HACK_DELAY_MS = 50;
        private const bool SCROLL_HACK_SHOULD_ANIMATE = false;

        /// <summary>
        /// Static, so it is shared by all page instances. It becomes true only after a
        /// StartUpMessage call succeeds, and no later OnAppearing repeats the request after that.
        /// It stays false when the request fails or reports no success, so the next page to appear
        /// tries again.
        /// </summary>
        public static bool HasDisplayedStartupMessage = false;
        private bool _IsInGarage;
        private bool _IsInArchive;
        private ButtonContentLayout _RegButtonContentLayout;
        /// <summary>
        /// Static re-entrancy guard for HandleRegTapped, shared across all pages: a tap on any page
        /// is ignored while a toggle is still in progress.
        /// </summary>
        static bool isBusyTogglingRegistration = false;
        double _DisplayWidth;
        /// <summary>
        /// Initialised to a new model, so Vdm is non-null before any assignment.
        /// </summary>
        private VelmeVikModel _Vdm = new VelmeVikModel();
        private bool _IsElectric;
        private bool _IsMotorbike;
        private bool _IsTrike;
        private bool _IsCar;
        private bool _IsLGVorHGV;
        private AndroidReminderSettings _AndroidReminderSettings;

        public bool IsInGarage
        {
            get
            {
                // True only when the service lists the vehicle and it is not archived. IsInArchive
                // runs the same test with Archived set, so at most one of the two is true.
                return ( VelmeVikService.Instance.IsInGarage( Vdm ) && !Vdm.PVD.Archived );
            }
            set
            {
                SetField( ref _IsInGarage, value );
            }
        }
        public bool IsInArchive
        {
            get
            {
                return ( VelmeVikService.Instance.IsInGarage( Vdm ) && Vdm.PVD.Archived );
            }
            set
            {
                SetField( ref _IsInArchive, value );
            }
        }
        public bool TapTextIsVisible
        {
            get
            {
                // The inverse of garage membership, whatever the archive state: true only when the
                // vehicle is not stored at all.
                return !( VelmeVikService.Instance.IsInGarage( Vdm ) );
            }
        }

        public ButtonContentLayout RegButtonContentLayout
        {
            get
            {
                // Android gets a spacing of 20 between the button image and its text, and every
                // other platform gets 6; a new layout object is built on each read.
                if ( Device.RuntimePlatform.Equals( "Android" ) )
                {
                    return new ButtonContentLayout( ButtonContentLayout.ImagePosition.Left, 20 );
                }
                else
                {
                    return new ButtonContentLayout( ButtonContentLayout.ImagePosition.Left, 6 );
                }
            }
            set
            {
                SetField( ref _RegButtonContentLayout, value );
            }
        }

        public double DisplayWidth
        {
            get
            {
                // Phones get the raw pixel width from MainDisplayInfo unchanged. Tablets get 75%
                // of the width in density-independent units: 2048 px at density 2 gives 2048 / 2 /
                // 100 * 75 = 768.
                var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
                var width = mainDisplayInfo.Width;
                var density = mainDisplayInfo.Density;
                var roundedWidth = width;
                if ( Device.Idiom == TargetIdiom.Tablet )
                {
                    roundedWidth = width / density / 100 * 75;
                }
                return roundedWidth;
            }
            set
            {
                SetField( ref _DisplayWidth, value );
            }
        }


        public VelmeVikModel Vdm
        {
            get
            {
                return _Vdm;
            }
            set
            {
                // Raises a notification even when the same instance is reassigned, whereas
                // SetField would skip a reference that compares equal.
                SetFieldIgnoreEquals<VelmeVikModel>( ref _Vdm, value );
                // Requires non-null VehicleDetails, Fuel and Wheelplan. The ToUpper comparison
                // makes "Electric" and "electricity" both set IsElectric.
                IsElectric = ( value.VehicleDetails.Fuel.ToUpper().Equals( "ELECTRIC" ) || value.VehicleDetails.Fuel.ToUpper().Equals( "ELECTRICITY" ) );
                // The Wheelplan checks are case-sensitive substring tests: "WHEEL" plus "2" marks
                // a motorbike, and "WHEEL" plus "3" marks a trike. A plan containing both digits
                // would set both flags.
                IsMotorbike = value.VehicleDetails.Wheelplan.Contains( "WHEEL" ) && value.VehicleDetails.Wheelplan.Contains( "2" );
                IsTrike = value.VehicleDetails.Wheelplan.Contains( "WHEEL" ) && value.VehicleDetails.Wheelplan.Contains( "3" );
            }
        }

        public bool IsElectric
        {
            get
            {
                return _IsElectric;
            }
            set
            {
                SetField( ref _IsElectric, value );
            }
        }
        public bool IsMotorbike
        {
            get
            {
                return _IsMotorbike;
            }
            set
            {
                SetField( ref _IsMotorbike, value );
            }
        }

        public bool IsTrike
        {
            get
            {
                return _IsTrike;
            }
            set
            {
                SetField( ref _IsTrike, value );
            }
        }

        public bool IsCar
        {
            get
            {
                bool result = false;
                // When a type approval is known, the vehicle is a car only if Wheelplan lacks
                // "WHEEL" and the approval contains none of L, M2, M3, N, O, T, G or S. These are
                // case-sensitive substring tests, so "M1" passes but "M1G" fails on "G".
                if ( !( Vdm.VehicleDetails.VehicleTypeApproval.ToUpper().Contains( "NOT AVAILABLE" ) ) )
                {

                    if ( !( Vdm.VehicleDetails.Wheelplan.Contains( "WHEEL" ) ) ) //not motorcycle or trike
                    {
                        result = true;
                        if ( Vdm.VehicleDetails.VehicleTypeApproval.Contains( "L" ) )
                        {
                            result = false;
                        }
                        if ( Vdm.VehicleDetails.VehicleTypeApproval.Contains( "M2" ) )
                        {
                            result = false;
                        }
                        if ( Vdm.VehicleDetails.VehicleTypeApproval.Contains( "M3" ) )
                        {
                            result = false;
                        }
                        if ( Vdm.VehicleDetails.VehicleTypeApproval.Contains( "N" ) )
                        {
                            result = false;
                        }
                        if ( Vdm.VehicleDetails.VehicleTypeApproval.Contains( "O" ) )
                        {
                            result = false;
                        }

                        if ( Vdm.VehicleDetails.VehicleTypeApproval.Contains( "T" ) )
                        {
                            result = false;
                        }
                        if ( Vdm.VehicleDetails.VehicleTypeApproval.Contains( "G" ) )
                        {
                            result = false;
                        }
                        if ( Vdm.VehicleDetails.VehicleTypeApproval.Contains( "S" ) )
                        {
                            result = false;
                        }
                    }
                }
                else
                {
                    // When no approval is available, the body shape decides instead. An
                    // upper-cased Wheelplan containing "2 AXLE RIGID BODY" counts as a car when
                    // RevenueWeight is at most 3500, so 3200 passes and 3600 does not.
                    if ( Vdm.VehicleDetails.Wheelplan.ToUpper().Contains( "2 AXLE RIGID BODY" ) && Vdm.VehicleDetails.RevenueWeight <= 3500 )
                    {
                        result = true;
                    }
                }
                return result;
            }
            set
            {
                SetField( ref _IsCar, value );
            }
        }

        public bool IsLGVorHGV
        {
            get
            {
                bool result = false;
                // True when a known, upper-cased approval contains "N", "M2" or "M3". An approval
                // reading "NOT AVAILABLE" gives false, and unlike IsCar there is no Wheelplan or
                // weight fallback.
                if ( !( Vdm.VehicleDetails.VehicleTypeApproval.ToUpper().Contains( "NOT AVAILABLE" ) ) )
                {

                    if ( Vdm.VehicleDetails.VehicleTypeApproval.ToUpper().Contains( "N" ) )
                    {
                        result = true;
                    }
                    if ( Vdm.VehicleDetails.VehicleTypeApproval.ToUpper().Contains( "M2" ) )
                    {
                        result = true;
                    }
                    if ( Vdm.VehicleDetails.VehicleTypeApproval.ToUpper().Contains( "M3" ) )
                    {
                        result = true;
                    }

                }
                return result;
            }
            set
            {
                SetField( ref _IsLGVorHGV, value );
            }
        }


        public async Task ScrollHack( ScrollView sv, bool shouldAnimate )
        {
            // Moves to a thread-pool task only to queue ScrollToAsync(0, 0) back onto the main
            // thread. The returned task completes once the scroll is queued, which may be before
            // it has run.
            await Task.Run( () =>
            {
                Device.BeginInvokeOnMainThread( () =>
                {
                    sv.ScrollToAsync( 0, 0, shouldAnimate );
                } );

            } );

        }

        public AndroidReminderSettings AndroidReminderSettings
        {
            get
            {
                return _AndroidReminderSettings;
            }
            set
            {
                SetField( ref _AndroidReminderSettings, value );
            }
        }

        public void HandleToggleVehicleInGarageEvent( ToggleVehicleInGarageEvent toggleVehicleInGarageEvent )
        {
            bool eventProcessed = false;
            // Events for other registrations are ignored. The Vdm?. guards make a null current
            // model or details compare as unequal instead of throwing, but the event's own Vdm and
            // registration must be non-null.
            if (toggleVehicleInGarageEvent.Vdm.VehicleDetails.Registration.Equals(Vdm?.VehicleDetails?.Registration))
            {
                eventProcessed = true;
                // Going through the setter recomputes the vehicle-type flags. The garage
                // properties store nothing, so bindings only re-read them when their names are
                // raised below.
                Vdm = toggleVehicleInGarageEvent.Vdm;
                //reset any display bindings
                OnPropertyChanged( "IsInGarage" );
                OnPropertyChanged( "IsInArchive" );
                OnPropertyChanged( "TapTextIsVisible" );
            }
            // Logged for every event received, whether it was processed or not.
            Logger.Log(this, String.Format("Received ToggleVehicleInGarageEvent processed:{0} for Vrm:{1}", eventProcessed , toggleVehicleInGarageEvent.Vdm.VehicleDetails.Registration));
        }

        public async Task<bool> HasPremium()
        {

            // Resolves the factory and awaits the purchase manager on every call; the result is
            // true when any premium tier is held.
            IObjectFactory objectFactory = NinjectKernel.Instance.kernel.Get<IObjectFactory>();
            PurchaseManager purchaseManager = await objectFactory.GetPurchaseManager();
            return purchaseManager.HasAnyPremium();
        }

        public async Task<bool> HasPremiumAndLoggedIn()
        {
            var authService = NinjectKernel.Instance.kernel.Get<AuthService>();
            // The auth service is always resolved, but because && short-circuits, IsLoggedIn is
            // queried only once the awaited premium check returns true.
            var hasPremAndLogin = await HasPremium() && authService.IsLoggedIn();
            return hasPremAndLogin;
        }

        public async void DisplayLoginAndRegisterPopup( bool showLogin )
        {
            // async void, so callers cannot await this or observe its failures. The push itself,
            // done without animation, is handed as a callback to Utility.DisplayPopup together
            // with the popup's type and name.
            var popup = new LoginAndRegisterPopup( this, showLogin );
            await Utility.DisplayPopup( popup, typeof( LoginAndRegisterPopup ), "LoginAndRegisterPopup", async () =>
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync( popup, false );

            } );
        }

        public async Task DisplayPremiumDetails( string requestReason )
        {
            // The purchase manager is fetched before navigating so the PremiumUpgradePage
            // constructor receives it. The push is passed as a callback to Utility.DisplayPage
            // along with this page and the page type.
            PurchaseManager purchaseManager = await NinjectKernel.Instance.kernel.Get<IObjectFactory>().GetPurchaseManager();

            await Utility.DisplayPage( this, typeof( PremiumUpgradePage ), "PremiumUpgradePage", async () =>
            {
                await Navigation.PushAsync( new PremiumUpgradePage( purchaseManager, requestReason ) );
            } );
        }

        public async void HandleRegTapped( object sender, EventArgs e )
        {
            // The check and the set happen under one lock, so two rapid taps cannot both start a
            // toggle.
            lock ( this )
            {
                if ( isBusyTogglingRegistration )
                    return;
                isBusyTogglingRegistration = true;
            }
            // A stored vehicle is removed only after a delete prompt with a red accept button; the
            // toggle then removes it.
            if ( VelmeVikService.Instance.IsInGarage( Vdm ) )
            {
                bool shouldDelete = await DisplayAlertPopup( "Delete " + Vdm.VehicleDetails.Registration + "?", "Do you want to delete " + Vdm.VehicleDetails.Registration + " from your garage?\n\nThis action will also delete any purchases, images, notifications and notes associated to this vehicle.", "Delete", "Cancel", ( (Color)Application.Current.Resources["StatusRed"] ).ToHex() );
                if ( shouldDelete )
                {
                    AnalyticsManager.RegisterEvent( this, Constants.ANALYTIC_EVENT_REGISTRATION_PLATE_TOGGLED, new Dictionary<string, string>() { { "Why", "Removed Vehicle" } } );
                    //Vehicle is in garage, so delete it
                    await VelmeVikService.Instance.ToggleVehicleInGarage( Vdm );
                }
            }
            else
            {
                // A false result is treated as the add being refused, and the response depends on
                // the user's tier. Non-premium users are sent to the upgrade page. Legacy premium
                // and subscription users each get an alert quoting their own garage-size constant.
                // A premium user with neither of those two tiers sees no message.
                if ( await VelmeVikService.Instance.ToggleVehicleInGarage( Vdm ) == false )
                {
                    var purchaseManager = await NinjectKernel.Instance.kernel.Get<IObjectFactory>()
                        .GetPurchaseManager();
                    if ( purchaseManager.HasAnyPremium() == false )
                    {
                        await DisplayPremiumDetails( Constants.ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_GARAGE_SIZE );
                    }
                    else if ( purchaseManager.HasLegacyPremium() )
                    {
                        await DisplayAlertPopup( "Max Garage Limit",
                            $"As a premium user you can store up to " +
                            $"{Constants.LEGACY_PREMIUM_MAX_GARAGE_SIZE}" +
                            $" vehicles.\n\nPlease purchase a vehicle check or detailed vehicle spec to add this " +
                            $"vehicle to your garage or remove vehicles from your garage to free up storage.", "OK"
                        );
                    }
                    else if ( purchaseManager.HasPremiumSubcription() )
                    {
                        await DisplayAlertPopup( "Max Garage Limit",
                            $"As a premium user you can store up to " +
                            $"{Constants.PREMIUM_LIFETIME_AND_SUB_MAX_GARAGE_SIZE}" +
                            $" vehicles.\n\nPlease purchase a vehicle check or detailed vehicle spec to add this " +
                            $"vehicle to your garage or remove vehicles from your garage to free up storage.", "OK"
                        );
                    }
                }
                else
                {
                    AnalyticsManager.RegisterEvent( this, Constants.ANALYTIC_EVENT_REGISTRATION_PLATE_TOGGLED, new Dictionary<string, string>() { { "Why", "Added Vehicle" } } );
                }

            }
            // Released only after every await above, so the guard covers the whole
            // prompt-and-toggle sequence, including any popups.
            lock ( this )
            {
                isBusyTogglingRegistration = false;
            }
        }

        public async Task<string> DisplayUserEntryPopup( string alertTitle, string alertMessage, string placeholder, string initialValue, int length, Keyboard keyboard, string acceptButtonText )
        {
            try
            {
                // Pushes the custom entry popup with animation and waits on its PopupClosedTask
                // for the entered text. If building or showing the popup throws, the exception is
                // reported and the built-in DisplayPromptAsync runs instead, with "OK" as the
                // default accept text and an empty initial value.
                var popup = new UserEntryPopup( alertTitle, alertMessage, placeholder, initialValue, length, keyboard, acceptButtonText );
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync( popup, true );

                Task<string> t = popup.PopupClosedTask;
                string result = await t;
                return result;
            }
            catch ( Exception e )
            {
                AnalyticsManager.HandleException( Constants.EXCEPTION_SUMMARY_PROBLEM_LOADING_CUSTOM_POP_UP, this, e );
                return await DisplayPromptAsync( alertTitle, alertMessage, acceptButtonText ?? "OK", "Cancel", placeholder, length, keyboard, initialValue ?? "" );
            }
        }

        public async Task<bool> DisplayAlertPopup( string alertTitle, string alertMessage, string acceptButtonText = "OK", string cancelButtonText = null, string accpetButtonColour = null )
        {
            try
            {
                // Returns the popup's close result; callers here treat true as the accept button.
                var popup = new DisplayAlertPopup( alertTitle, alertMessage, acceptButtonText, cancelButtonText, accpetButtonColour );
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync( popup, true );

                return await popup.PopupClosedTask;
            }
            catch ( Exception e )
            {
                AnalyticsManager.HandleException( Constants.EXCEPTION_SUMMARY_PROBLEM_LOADING_CUSTOM_POP_UP, this, e );
                // The built-in DisplayAlert fallback needs a cancel label, so a one-button alert
                // gains a "Cancel" button on this path.
                if ( cancelButtonText == null )
                {
                    cancelButtonText = "Cancel";
                }
                return await DisplayAlert( alertTitle, alertMessage, acceptButtonText, cancelButtonText );
            }
        }

        public void AlertSendEmail( string alertTitle, string alertMessage, string emailSubject, string emailMessage, bool sendLogs = false )
        {

            // Marshals to the main thread so background code can call it. The method returns at
            // once without waiting for the user.
            Device.BeginInvokeOnMainThread( async () =>
            {
                Logger.Log( this, $"AlertSendEmail invoked alertTitle:{alertTitle} alertMessage:{alertMessage} emailSubject:{emailSubject} sendLogs:{sendLogs}" );


                // Connection-lost messages (case-sensitive match) and maintenance messages
                // (case-insensitive match) get a plain OK alert with no offer to email.
                if ( alertMessage.Contains( "Connection to server lost" ) || alertMessage.ToLower().Contains( "maintenance" ) )
                {
                    await DisplayAlertPopup( alertTitle, alertMessage );
                }
                else
                {
                    if ( await DisplayAlertPopup( alertTitle, alertMessage, "Send Email", "Cancel" ) )
                    {
                        if ( sendLogs )
                        {
                            // When sendLogs is set, the full log text from Logger is appended
                            // before SendEmail prepends device and purchase details.
                            emailMessage += "\n\nLogs..\n\n";
                            emailMessage += await Logger.getLogAsString();
                        }
                        SendEmail( emailSubject, emailMessage );
                    }
                }


            } );
        }

        public async void SendEmail( string emailSubject, string emailMessage )
        {
            // async void: callers see neither completion nor errors. The work moves to a
            // background task and then back to the main thread, where the composer and any
            // fallback popups run.
            await Task.Run( () =>
            {
                Device.BeginInvokeOnMainThread( async () =>
                {
                    EmailMessage message = null;

                    try
                    {
                        // iOS is labelled "iOS", and Android gets " (Google)" appended. Any other
                        // runtime platform is labelled plain "Android" with no suffix.
                        string platform = Device.RuntimePlatform == Device.iOS
                            ? Device.iOS
                            : Device.Android;
                        if ( Device.RuntimePlatform.Equals( Device.Android ) )
                        {
                            platform += " (Google)";
                        }


                        //add who we are logged in as to the email (just in case we mix up login with purchases)
                        string loggedInUserDebug = "";
                        var authService = NinjectKernel.Instance.kernel.Get<AuthService>();
                        // The ?. tolerates a null auth service, and only the email from the last
                        // auth response is included.
                        var lastAuthResponse = authService?.GetLastAuthResponse();
                        if ( lastAuthResponse != null && lastAuthResponse.Email != null )
                        {
                            loggedInUserDebug += "Login: " + lastAuthResponse.Email + "\n";
                        }

                        //add what purchases we have to the email
                        var purchaseMan = await NinjectKernel.Instance.kernel.Get<IObjectFactory>().GetPurchaseManager();
                        var legacyPremPurchase = purchaseMan.LegacyPremiumPurchaseId();
                        var subPremPurchase = purchaseMan.SubPremiumPurchaseId();
                        var lifetimePremPurchase = purchaseMan.LifetimePremiumPurchaseId();
                        // One line per tier; each purchase id that is null is shown as "None".
                        var purchaseDebug = $"LegacyPremiumPurchase: {(legacyPremPurchase != null ? legacyPremPurchase : "None")}\n" +
                                            $"SubPremPurchase:{(subPremPurchase != null ? subPremPurchase : "None")}\n" +
                                            $"LifetimePremPurchase:{(lifetimePremPurchase != null ? lifetimePremPurchase : "None")}\n";

                        // The body runs in this order: platform and OS version, device model, app
                        // version and build, the login line, the purchase lines, then the caller's
                        // message.
                        message = new EmailMessage
                        {
                            Subject = "GalveTor - " + emailSubject,
                            Body = "Platform: " + platform + ", Version: " + DeviceInfo.VersionString + "\nModel: " + DeviceInfo.Model + "\nVersion: " + GalveTor.Constants.APP_VERSION + " Build " + GalveTor.Constants.APP_BUILD + "\n" +
                            loggedInUserDebug + purchaseDebug + emailMessage + "\n\n\n",
                            To = new List<string>() { GalveTor.Constants.VS_EMAIL_ADDRESS }
                        };

                        await Xamarin.Essentials.Email.ComposeAsync(message);
                    }
                    catch ( Xamarin.Essentials.FeatureNotSupportedException fbsEx )
                    {
                        // Email is not supported on this device
                        AnalyticsManager.HandleException( Constants.EXCEPTION_SUMMARY_FAILED_TO_SEND_EMAIL, this, fbsEx, new Dictionary<string, string>() { { "Subject", emailSubject } } );
                        // Choosing "Copy Email" builds a plain-text To/Subject/body block and
                        // removes the trailing comma after the last recipient. It then copies the
                        // block to the clipboard and publishes a toast event.
                        if ( await DisplayAlertPopup( "GalveTor", "No email accounts found on this device. Please send an email to:\n\n" + Constants.VS_EMAIL_ADDRESS, "Copy Email", "Cancel" ) )
                        {
                            string fallbackEmail = "To: ";
                            foreach ( string to in message.To )
                            {
                                fallbackEmail += to + ",";
                            }
                            fallbackEmail = fallbackEmail.Remove( fallbackEmail.Length - 1, 1 );
                            fallbackEmail += "\n\nSubject: " + message.Subject + "\n\n";
                            fallbackEmail += message.Body;
                            Clipboard.SetTextAsync( fallbackEmail );
                            hub.Publish( new ProgressEvent( ProgressEvent.ProgressEventEnum.displayToast, "copied to clipboard", -1 ) );
                        }

                    }
                    catch ( Exception ex )
                    {
                        // Some other exception occurred
                        AnalyticsManager.HandleException( Constants.EXCEPTION_SUMMARY_FAILED_TO_SEND_EMAIL, this, ex, new Dictionary<string, string>() { { "Subject", emailSubject } } );
                        // A failure before the message was built leaves message null. In that case
                        // a minimal message is made from the subject and raw body, without device
                        // or purchase details.
                        if ( await DisplayAlertPopup( "GalveTor", "Sorry, an error occurred. Please send an email to:\n\n" + Constants.VS_EMAIL_ADDRESS, "Copy Email", "Cancel" ) )
                        {
                            if ( message == null )
                            {
                                message = new EmailMessage { Subject = "GalveTor - " + emailSubject, Body = emailMessage, To = new List<string>() { GalveTor.Constants.VS_EMAIL_ADDRESS } };
                            }
                            string fallbackEmail = "To: ";
                            foreach ( string to in message.To )
                            {
                                fallbackEmail += to + ",";
                            }
                            fallbackEmail = fallbackEmail.Remove( fallbackEmail.Length - 1, 1 );
                            fallbackEmail += "\n\nSubject: " + message.Subject + "\n\n";
                            fallbackEmail += message.Body;
                            Clipboard.SetTextAsync( fallbackEmail );
                            hub.Publish( new ProgressEvent( ProgressEvent.ProgressEventEnum.displayToast, "copied to clipboard", -1 ) );
                        }
                    }
                } );
            } );
        }


        public async Task<bool> HasNetworkConnection()
        {
            // Both full and constrained internet count as connected. Otherwise an alert is shown,
            // and false is returned only after the user dismisses it.
            if ( Connectivity.NetworkAccess == NetworkAccess.Internet ||
                                        Connectivity.NetworkAccess == NetworkAccess.ConstrainedInternet )
            {
                return true;
            }
            else
            {

                await DisplayAlertPopup( "No Network Connection", "Please check your internet connection and try again", "OK" );
                return false;
            }
        }

        protected override void OnAppearing()
        {
            if ( HasDisplayedStartupMessage == false )
            {
                // StartUpMessage is async void and is not awaited, so the page finishes appearing
                // while the request runs.
                StartUpMessage();
            }

            // Start and stop use the same type test, so every start in OnAppearing is paired with
            // a stop in OnDisappearing.
            if ( networkMonitoringPages.Any( c => c.IsInstanceOfType( this ) ) )
            {
                NetworkStability.Current.StartNetworkMonitor();
            }
        }

        protected override void OnDisappearing()
        {
            if ( networkMonitoringPages.Any( c => c.IsInstanceOfType( this ) ) )
            {
                NetworkStability.Current.StopNetworkMonitor();
            }
        }

        public async Task<bool> PreventStart()
        {
            bool returnVal = false;
            StandardKernel kernel = NinjectKernel.Instance.kernel;

            // The first request is made without the temporary auth code. Only a response asking to
            // prevent start triggers the retry, and the second answer decides. A null response
            // lets the app start.
            StartupResponse startupResponse = await kernel.Get<SimpleService>().GetStartupResponse(false, false);
            if(startupResponse != null && startupResponse.PreventStart ) 
            {
                //check again using temp authcode
                startupResponse = await kernel.Get<SimpleService>().GetStartupResponse(true, false);
            }

            if ( startupResponse != null && startupResponse.PreventStart )
            {
                // The unsupported-version text is matched case-insensitively and replaced by a
                // fixed update prompt. The store page opens only on Android after "Update" is
                // tapped; on other platforms the prompt simply closes. Any other block message is
                // shown exactly as the server sent it.
                if ( startupResponse.PreventStartMessage.ToLower().Contains( "this version of galvetor is no longer supported" ) )
                {
                    if ( await DisplayAlertPopup( "GalveTor", "This version of GalveTor is no longer supported⛔\uFE0F\n\nPlease update GalveTor to the latest version 😎", "Update" ) )
                    {
                        if ( Device.RuntimePlatform.Equals( "Android" ) )
                        {
                            await Launcher.OpenAsync( "https://play.google.com/store/apps/details?id=com.obvemex.galvetor" );
                        }

                    }
                }
                else
                {
                    await DisplayAlertPopup( "GalveTor", startupResponse.PreventStartMessage, "OK" );
                }
                // True means start was blocked, and it is returned only after the relevant popup
                // has been dismissed.
                returnVal = true;
            }
            return returnVal;

        }

        public async void StartUpMessage()
        {
            try
            {
                StandardKernel kernel = NinjectKernel.Instance.kernel;

                var authService = NinjectKernel.Instance.kernel.Get<AuthService>();
                // Requested with the second flag true, unlike PreventStart. Nothing below is
                // applied, and the flag stays false, unless Success is set.
                StartupResponse startupResponse = await kernel.Get<SimpleService>().GetStartupResponse(false, true);
                ILocalStorageService localStorageService = kernel.Get<ILocalStorageService>();
                if ( startupResponse != null && startupResponse.Success )
                {
                    if ( startupResponse.StartupMessage != null && startupResponse.StartupMessage.Length > 0 )
                    {
                        if ( startupResponse.StartupMessage.ToLower().Contains( "this version of galvetor is no longer supported" ) )
                        {
                            if ( await DisplayAlertPopup( "GalveTor", "This version of GalveTor is no longer supported⛔\uFE0F\n\nPlease update GalveTor to the latest version 😎", "Update" ) )
                            {
                                if ( Device.RuntimePlatform.Equals( "Android" ) )
                                {
                                    await Launcher.OpenAsync( "https://play.google.com/store/apps/details?id=com.obvemex.galvetor" );
                                }

                            }
                        }
                        else
                        {
                            await DisplayAlertPopup( "GalveTor", startupResponse.StartupMessage, "OK" );
                        }

                    }

                    double vehicleCheckLimit;
                    // Server settings are applied only after any message popup has been dismissed.
                    // A non-numeric threshold is ignored and the current value kept; "3600", for
                    // example, sets the threshold to 3600.
                    if ( ( startupResponse.VehicleUpdateThresholdSeconds != null ) && Double.TryParse( startupResponse.VehicleUpdateThresholdSeconds, out vehicleCheckLimit ) )
                    {
                        Constants.VEHICLE_UPDATE_THRESHOLD_IN_SECONDS = vehicleCheckLimit;
                    }
                    if ( startupResponse.VrmRegex != null )
                    {
                        // Replaces the in-memory pattern and persists it under its storage key. An
                        // invalid pattern makes the Regex constructor throw, which lands in the
                        // catch below.
                        Constants.VALID_REGISTRATION_SYNTAX = new System.Text.RegularExpressions.Regex( startupResponse.VrmRegex );
                        localStorageService.storeString( Constants.STORAGE_KEY_FOR_VRM_REGEX, startupResponse.VrmRegex );
                    }

                    // Feature flags are copied straight from the response, overwriting any earlier
                    // values.
                    Constants.DISPLAY_CONFUSED = startupResponse.ConfusedShowInApp;
                    Constants.DISPLAY_SALVAGE = startupResponse.SalvageShowInApp;
                    Constants.DISPLAY_DETAILED_VEHICLE_SPEC = startupResponse.DetailedVehicleSpecShowInApp;
                    Constants.DISPLAY_FREE_POLICE_STOLEN_CHECK = startupResponse.StolenShowInApp;
                    HasDisplayedStartupMessage = true;
                }
            }
            catch ( Exception e )
            {
                // Any failure is reported and offered as a support email with logs.
                // HasDisplayedStartupMessage stays false, so the next page to appear retries.
                AnalyticsManager.HandleException( Constants.EXCEPTION_GENERAL, this, e );
                AlertSendEmail( "GalveTor", "Sorry, an error occurred\n\nPlease email us if you need support", "Caught Exception", "BaseContentPage.StartUpMessage()\n\n" + e.Message, true );
            }
        }

        /// <summary>
        /// Assigns and raises PropertyChanged, using the caller's name from CallerMemberName, only
        /// when the default equality comparer sees a change. It returns whether it did, so setting
        /// IsElectric to false twice notifies once.
        /// </summary>
        protected bool SetField<T>( ref T field, T value, [CallerMemberName] string propertyName = null )
        {
            if ( EqualityComparer<T>.Default.Equals( field, value ) )
            {
                return false;
            }

            field = value;
            OnPropertyChanged( propertyName );
            return true;
        }
        /// <summary>
        /// Always assigns, always notifies, and always returns true; used where an equal value must
        /// still refresh bindings.
        /// </summary>
        protected bool SetFieldIgnoreEquals<T>( ref T field, T value, [CallerMemberName] string propertyName = null )
        {
            field = value;
            OnPropertyChanged( propertyName );
            return true;
        }
    }
}
