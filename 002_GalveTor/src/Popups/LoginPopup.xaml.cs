/*
 * Runs a login popup whose Email and Password properties are bound to the XAML entries. The login
 * and forgotten-password handlers check those values and confirm network access, then call
 * AuthService.Login or SimpleService.RequestPasswordReset. Around each server call they show and
 * dismiss a spinner through ProgressEvent messages on the shared hub, and they finish by recording
 * a result with AnalyticsManager. A failed login hands off to LoginSupportPopup, passing on the
 * page object received at construction, while a successful one pops the popup stack.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Connectivity;
using PubSub;
using Rg.Plugins.Popup.Services;
using GalveTor.CustomRenderers;
using GalveTor.Services;
using GalveTor.Base;
using GalveTor.ViewModels;
using GalveTor.Models.Entities;

namespace GalveTor.Popups {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPopup : BasePopup {
        /// <summary>
        /// Set once in the constructor; HandleLoginClicked calls its Login method with the current
        /// Email and Password.
        /// </summary>
        public AuthService AuthService { get; private set; }


        /// <summary>
        /// The caller's page, kept untyped; it is passed on to LoginSupportPopup and cast to
        /// BaseContentPage for the reset-failure alert, then set to null in OnClose.
        /// </summary>
        private Object Page;

        // I tried to set the width of the popup by setting this in xaml, but could never get it
        // to bind to the popup page width, so I have added this code to plumb it all together.
        double _PopupWidthCustom;
        /// <summary>
        /// Recomputed on every read from the main page width, so a main page 400 units wide gives
        /// 400 / 100 * 85 = 340.
        /// </summary>
        public double PopupWidthCustom {
            get {
                // 85%
                return Xamarin.Forms.Application.Current.MainPage.Width / 100 * 85;
            }
            set {
                SetField(ref _PopupWidthCustom, value);
            }
        }

        /// <summary>
        /// Every assignment, including the one in the constructor, passes through
        /// ValidateEmailAddress, so the stored value is cut to at most MAXIMUM_EMAIL_CHARS
        /// characters.
        /// </summary>
        public string Email {
            get {
                return _Email;
            }
            set {
                SetFieldIgnoreEquals(ref _Email, ValidateEmailAddress(value));
            }
        }
        public string Password {
            get {
                return _Password;
            }
            set {
                SetField(ref _Password, value);
            }
        }

        //service interface is a transient so we need grab the instance in the constructor
        private readonly Hub hub = Hub.Default;
        /// <summary>
        /// A separate instance owned by this popup, used only for the password reset request.
        /// </summary>
        private readonly SimpleService SimpleService = new SimpleService();

        private string _Email = "";
        private string _Password = "";

        /// <summary>
        /// Email is assigned before InitializeComponent and BindingContext, so when the bindings
        /// attach they read the registered address already in place.
        /// </summary>
        public LoginPopup(AuthService _authService, Object _page, string _registeredEmail) {

            Page = _page;
            AuthService = _authService;
            Email = _registeredEmail;

            InitializeComponent();

            // ShowLabel exists only after InitializeComponent, so the tap handler is attached
            // here; each tap toggles the password masking.
            ShowLabel.GestureRecognizers.Add(new TapGestureRecognizer() {
                Command = new Command(() => OnLabelClicked())
            });

            BindingContext = this;
        }

        protected override void OnAppearing() {
            base.OnAppearing();
            // If the user has been to register (or is updating)
            // the email already filled in, go straight to the
            // password box.
            if (Email.Length > 0) {
                PasswordEntry.Focus();
            } else {
                EmailEntry.Focus();
            }
        }

        public override void OnClose(object sender, EventArgs e) {
            base.OnClose(sender, e);

            Page = null;
        }

        private void OnLabelClicked() {
            // Flip from password to clear text and back,
            // changing the show password button at the same time
            if (PasswordEntry.IsPassword) {
                PasswordEntry.IsPassword = false;
                ShowLabel.Text = "\uF070";
            } else {
                PasswordEntry.IsPassword = true;
                ShowLabel.Text = "\uF06E";
            }

        }

        // Check and warn if there is no network connection. Returns true if there IS a connection
        public async Task<bool> HasNetworkConnection() {
            // Returns true at once when connected; otherwise pushes an alert popup and returns
            // false, so callers skip the server call.
            if (CrossConnectivity.Current.IsConnected) {
                return true;
            } else {
                DisplayAlertPopup displayAlertPopup = new DisplayAlertPopup("No Network Connection", "Please check your network connection and try again");
                await PopupNavigation.Instance.PushAsync(displayAlertPopup);
                return false;
            }
        }

        /// <summary>
        /// Wait until the async operation has completed, before providing feedback to the user
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void HandleLoginClicked(object sender, EventArgs e) {

            // Defaults reported when no branch changes them: with no network connection the login
            // result stays Unknown and the error stays null.
            string analyticResult = "Unknown";
            string analyticError = null;


            // An address only needs to be non-empty and contain an @, and the password must be at
            // least MINIMUM_PASSWORD_CHARS long; a correct address with a short password still
            // takes the else branch and is logged as an invalid email address.
            if (Email.Length > 0 &&
                Email.Contains("@") &&
                Password.Length >= GalveTor.Constants.MINIMUM_PASSWORD_CHARS) {

                if (await HasNetworkConnection()) {
                    // The spinner is shown before the awaited Login call and dismissed right after
                    // it, whatever the outcome.
                    hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displaySpinner, "Logging in...", -1.0f));

                    AuthResponse authResponse = await AuthService.Login(Email, Password);

                    hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner, "", -1.0f));

                    // On failure the server message, the typed email and the page go to
                    // LoginSupportPopup, which is pushed over this popup without animation.
                    if (!authResponse.Success) {
                        analyticResult = "Error";
                        analyticError = authResponse.ServiceMessage;
                        LoginSupportPopup loginSupportPopup = new LoginSupportPopup(authResponse.ServiceMessage, Email, Page);
                        await PopupNavigation.Instance.PushAsync(loginSupportPopup, false);
                    }

                    if (authResponse.Success) {
                        analyticResult = "Success";
                        // On success the topmost popup is popped, which closes this one when
                        // nothing has been pushed above it.
                        await PopupNavigation.Instance.PopAsync();
                    }

                }

            } else {
                analyticResult = "Invalid email address";
                await DisplayAlert("GalveTor", "Please enter a valid email address and password to log in", "OK");
            }
            // Reached on every branch, so each attempt records one login analytics event.
            AnalyticsManager.RegisterEvent(this, GalveTor.Constants.ANALYTIC_EVENT_PROFILE_USER_LOGIN, new Dictionary<string, string> {
                { "Result", analyticResult },
                { "Error", analyticError }
            });
        }


        /// <summary>
        /// Needs only the email, not the password; the result stays Cancelled when there is no
        /// connection or the user declines the confirmation dialog.
        /// </summary>
        private async void HandleForgottenPasswordClicked(object sender, EventArgs arg) {
            string analyticResult = "Cancelled";
            string analyticError = null;

            if (Email.Length > 0 && Email.Contains("@")) {

                if (await HasNetworkConnection()) {
                    // DisplayAlert returns true only for the Reset Password button, so Cancel
                    // skips both the request and the spinner.
                    if (await DisplayAlert(
                        "GalveTor",
                        "Reset password?\n\nTap below to request an email with a link to reset your password",
                        "Reset Password",
                        "Cancel")) {

                        hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displaySpinner, "Requesting password reset...", -1.0f));

                        BaseServerResponse PwResponse = await SimpleService.RequestPasswordReset(Email);

                        hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner, "", -1.0f));

                        // A failed reset calls AlertSendEmail on the page, cast to
                        // BaseContentPage, with the server message and a body holding the typed
                        // address and that message.
                        if (PwResponse.Success) {
                            analyticResult = "Success";
                            await DisplayAlert("GalveTor", "Password reset\n\nPlease check your email and click on the link in the email to reset your password", "OK");
                        } else {
                            ((BaseContentPage)Page).AlertSendEmail("GalveTor", "Password reset failed due to the following:\n\n" + PwResponse.ServiceMessage + "\n", "User Account Support", "User email: " + Email + "\nServer response: " + PwResponse.ServiceMessage, false);
                            analyticResult = "Error";
                            analyticError = PwResponse.ServiceMessage;
                        }

                    }
                }
            } else {
                analyticResult = "Invalid";
                await DisplayAlert("GalveTor", "Please enter your email address to reset your password", "OK");
            }
            AnalyticsManager.RegisterEvent(this, GalveTor.Constants.ANALYTIC_EVENT_PROFILE_USER_RESET_PASSWORD, new Dictionary<string, string> {
                { "Result", analyticResult },
                { "Error", analyticError }
            });

        }

        /// <summary>
        /// Shared Completed handler for both entries; it tells them apart by comparing the sender
        /// with the named entries.
        /// </summary>
        private void Handle_Completed(object sender, EventArgs e) {

            Entry UsedEntryBox = (Entry)sender;

            if (UsedEntryBox == EmailEntry) {

                PasswordEntry.Focus();

            }

            if (UsedEntryBox == PasswordEntry) {

                // Runs the same validation, network check and login as the button, so pressing
                // return in the password entry submits the form.
                HandleLoginClicked(sender, e);

            }
        }


        /// <summary>
        /// Only truncates: a value longer than MAXIMUM_EMAIL_CHARS keeps its first
        /// MAXIMUM_EMAIL_CHARS characters, and shorter values come back unchanged; the format is
        /// not checked here.
        /// </summary>
        private string ValidateEmailAddress(string _chars) {
            string finalChars = _chars;

            if (finalChars.Length > GalveTor.Constants.MAXIMUM_EMAIL_CHARS) {
                finalChars = finalChars.Substring(0, GalveTor.Constants.MAXIMUM_EMAIL_CHARS);
            }

            return finalChars;
        }

    }
}
