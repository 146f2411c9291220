/*
 * Backs a popup that lets the user either register or log in with an email and password, and
 * request a password reset. Typed text reaches the Email and Password setters, which cap its
 * length and, for the password, recompute the per-criterion flags that the XAML binds to. The
 * register, login and reset handlers each check the input locally, confirm there is a network,
 * bracket the service call with spinner events on the default PubSub hub, and report the result
 * through alerts on the hosting page. Each handler also records one analytics event carrying its
 * outcome label.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Ninject;
using Particle.Forms;
using PubSub;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using GalveTor.CustomRenderers;
using GalveTor.Services;
using GalveTor.Services.InternetConnectivity;
using GalveTor.Models.Entities;

namespace GalveTor.Popups {
    public partial class PremiumUpgradedPopup : BasePopup {
        /// <summary>
        /// Hosting page, cast to BaseContentPage whenever an alert or support email is shown;
        /// OnClose sets it to null.
        /// </summary>
        object Page;
        bool _DisplayPasswordStrengthIndicator, _BlankPassword, _WeakPassword, _FairPassword, _StrongPassword,
             _HasMinChars, _HasNumeric, _HasLowercase, _HasUppercase, _HasSpecialChars, _DisplayPasswordCriteriaPanel, _DisplayLogin, _IsLoggedIn;
        double _PopupWidthCustom;

        public bool DisplayPasswordStrengthIndicator {
            get { return _DisplayPasswordStrengthIndicator; }
            set { SetField (ref _DisplayPasswordStrengthIndicator, value); }
        }

        /// <summary>
        /// Taken from the Ninject kernel in the constructor; used for registration, login and the
        /// logged-in check.
        /// </summary>
        public AuthService AuthService { get; private set; }

        readonly PubSub.Hub hub = PubSub.Hub.Default;
        readonly SimpleService SimpleService = new SimpleService ();
        string _Email = string.Empty, _Password = string.Empty;

        public string Email {
            get { return _Email; }
            // Input is cut to the maximum email length first and then has trailing whitespace
            // removed, so the stored address may be shorter than what was typed.
            set { SetFieldIgnoreEquals (ref _Email, ValidateEmailAddress (value)); }
        }

        public string Password {
            get { return _Password; }
            // Setting the password also recalculates every strength flag, because ValidatePassword
            // calls CalculatePasswordStrength on the truncated text.
            set { SetFieldIgnoreEquals (ref _Password, ValidatePassword (value)); }
        }

        public bool BlankPassword {
            get { return _BlankPassword; }
            set { SetField (ref _BlankPassword, value); }
        }

        public bool WeakPassword {
            get { return _WeakPassword; }
            set { SetField (ref _WeakPassword, value); }
        }

        public bool FairPassword {
            get { return _FairPassword; }
            set { SetField (ref _FairPassword, value); }
        }

        public bool StrongPassword {
            get { return _StrongPassword; }
            set { SetField (ref _StrongPassword, value); }
        }

        Regex hasLowerCase = new Regex (@"[a-z]");
        Regex hasUpperCase = new Regex (@"[A-Z]");
        Regex hasNumbers = new Regex (@"[0-9]");
        /// <summary>
        /// Matches any non-word character or an underscore, so spaces and punctuation both count as
        /// special characters.
        /// </summary>
        Regex hasSpecialChars = new Regex (@"[\W_]");

        public bool HasMinChars {
            get { return _HasMinChars; }
            set { SetField (ref _HasMinChars, value); }
        }

        public bool HasNumeric {
            get { return _HasNumeric; }
            set { SetField (ref _HasNumeric, value); }
        }

        public bool HasLowercase {
            get { return _HasLowercase; }
            set { SetField (ref _HasLowercase, value); }
        }

        public bool HasUppercase {
            get { return _HasUppercase; }
            set { SetField (ref _HasUppercase, value); }
        }

        public bool HasSpecialChars {
            get { return _HasSpecialChars; }
            set { SetField (ref _HasSpecialChars, value); }
        }

        public bool DisplayPasswordCriteriaPanel {
            // The criteria panel is hidden in login mode whatever the backing field holds.
            get { return _DisplayPasswordCriteriaPanel && !DisplayLogin; }
            set { SetField (ref _DisplayPasswordCriteriaPanel, value); }
        }

        public bool DisplayLogin {
            get { return _DisplayLogin; }
            set {
                SetField (ref _DisplayLogin, value);
                // The criteria panel getter reads DisplayLogin, so switching mode must also raise
                // a change for that property, or the bound view would keep showing a stale panel
                // state.
                OnPropertyChanged (nameof (DisplayPasswordCriteriaPanel));
            }
        }

        public bool IsLoggedIn {
            get { return _IsLoggedIn; }
            set { SetField (ref _IsLoggedIn, value); }
        }

        /// <summary>
        /// The _displayLogin argument picks the starting mode: true opens the login form, false the
        /// registration form.
        /// </summary>
        public PremiumUpgradedPopup (object _page, bool _displayLogin) {
            Page = _page;
            DisplayLogin = _displayLogin;

            // The service is resolved before InitializeComponent so that it is already available
            // once the XAML elements are created.
            AuthService = NinjectKernel.Instance.kernel.Get<AuthService> ();

            InitializeComponent ();

            // Runs after InitializeComponent and before BindingContext is set, so the first
            // binding pass reads the current login state.
            IsLoggedIn = AuthService.IsLoggedIn ();

            ShowLabel.GestureRecognizers.Add (new TapGestureRecognizer {
                Command = new Command (this.OnLabelClicked),
            });

            // The popup acts as its own view model; every bindable property above is raised
            // through SetField on this instance.
            BindingContext = this;
        }

        protected override void OnAppearing () {
            base.OnAppearing ();
            // The particle canvas runs only while the popup is visible; OnClose stops it again.
            MyParticleCanvas.IsRunning = true;
        }

        public override void OnClose (object sender, EventArgs e) {
            base.OnClose (sender, e);
            Page = null;
            MyParticleCanvas.IsRunning = false;
        }

        void OnLabelClicked () {
            // Toggles masking of the password entry and swaps the label's glyph to match the new
            // state.
            if (PasswordEntry.IsPassword) {
                PasswordEntry.IsPassword = false;
                ShowLabel.Text = "\uF070";
            } else {
                PasswordEntry.IsPassword = true;
                ShowLabel.Text = "\uF06E";
            }
        }

        /// <summary>
        /// Returns true at once when any network status is reported. Otherwise it shows a "No
        /// Network Connection" alert through Utility.DisplayPopup, which receives the push as a
        /// callback, and returns false so the caller stops.
        /// </summary>
        public async Task<bool> HasNetworkConnection () {
            if (NetworkStability.Current.Status != NetworkStatus.None) {
                return true;
            } else {
                DisplayAlertPopup popup = new DisplayAlertPopup ("No Network Connection", "Please check your network connection and try again", "OK");
                await Utility.DisplayPopup (popup, typeof (DisplayAlertPopup), "DisplayAlertPopup", async () => {
                    await PopupNavigation.Instance.PushAsync (popup);
                });

                return false;
            }
        }

        /// <summary>
        /// Registration requires a valid email and a password that meets every criterion. Each
        /// branch sets auditResult, and one analytics event is recorded at the end whichever branch
        /// ran.
        /// </summary>
        async void HandleRegisterClicked (object sender, EventArgs e) {
            string auditResult = "Unknown";
            if (Utility.IsValidEmail (Email)) {
                // Checks the length directly rather than through HasMinChars; both compare against
                // the same minimum.
                if (HasNumeric && HasLowercase && HasUppercase && HasSpecialChars && Password.Length >= Constants.MINIMUM_PASSWORD_CHARS) {
                    bool hasNetWorkConnection = await HasNetworkConnection ();

                    if (hasNetWorkConnection) {
                        // The spinner is shown before the awaited call and dismissed right after
                        // it returns.
                        hub.Publish (new ProgressEvent (ProgressEvent.ProgressEventEnum.displaySpinner, "Registering...", -1));

                        AuthResponse authResponse = await AuthService.Register (Email, Password);

                        hub.Publish (new ProgressEvent (ProgressEvent.ProgressEventEnum.dismissSpinner, "", -1));

                        // On failure the server's message is shown in an alert that also offers a
                        // support email with the address and response filled in.
                        if (!authResponse.Success) {
                            auditResult = "Failed";
                            ((BaseContentPage) Page).AlertSendEmail ("GalveTor", "Registration failed due to the following:\n\n" + authResponse.ServiceMessage + "\n\nIf you need further support, please email us.",
                                "User Account Support",
                                "User email: " + Email + "\nServer response: " + authResponse.ServiceMessage);
                        } else {
                            // EmailVerified must be present and true to count as an existing
                            // verified account; null or false is treated as a new registration
                            // that still needs verifying.
                            if (authResponse.EmailVerified.HasValue && authResponse.EmailVerified.Value) {
                                auditResult = "Success - Already Registered";
                                OnClose (null, null);
                            } else {
                                auditResult = "Success - Registered";
                                await ((BaseContentPage) Page).DisplayAlertPopup ("Verify Account", "An email has been sent to:\n\n" + Email + "\n\nPlease open the email and tap on the verify button.\n\nOnce verified, you can log in to your account.");

                                // Pauses 250 ms after the verify alert is dismissed before the
                                // popup closes itself.
                                await Task.Delay (250);
                                OnClose (null, null);
                            }
                        }
                    } else {
                        auditResult = "No Internet";
                    }
                } else {
                    auditResult = "Password Not Strong Enough";
                    // The alert lists only the missing criteria, one bullet per failed check. For
                    // example, "abcdefgh1" produces bullets for an uppercase letter and a special
                    // character only.
                    string alert = "Password requires the following:\n\n";

                    if (Password.Length < Constants.MINIMUM_PASSWORD_CHARS) {
                        alert += "• min 8 characters\n";
                    }

                    if (!HasLowercase) {
                        alert += "• lowercase letter\n";
                    }

                    if (!HasUppercase) {
                        alert += "• uppercase letter\n";
                    }

                    if (!HasNumeric) {
                        alert += "• number\n";
                    }

                    if (!HasSpecialChars) {
                        alert += "• special character e.g. ! @ \u00A3 % ^ *";
                    }

                    await ((BaseContentPage) Page).DisplayAlertPopup ("GalveTor", alert);
                }
            } else {
                auditResult = "Invalid Email Address";
                await ((BaseContentPage) Page).DisplayAlertPopup ("GalveTor", "Please enter a valid email address.");
            }

            // "Unknown" is never overwritten on any path here, because every branch assigns its
            // own label.
            AnalyticsManager.RegisterEvent (this, Constants.ANALYTIC_EVENT_PROFILE_SIGN_UP, new System.Collections.Generic.Dictionary<string,string> {
                { "Result", auditResult },
            });
        }

        /// <summary>
        /// The Enter key on the email field moves focus to the password field; on the password
        /// field it submits the form for whichever mode is shown.
        /// </summary>
        void Handle_Completed (object sender, EventArgs e) {
            var currentBindable = (Entry) sender;

            if (currentBindable == EmailEntry) {
                PasswordEntry.Focus ();
            }

            if (currentBindable == PasswordEntry) {
                if (DisplayLogin) {
                    HandleLoginClicked (null, null);
                } else {
                    HandleRegisterClicked (null, null);
                }
            }
        }

        /// <summary>
        /// _chars must not be null, since its Length is read first. Truncation happens before
        /// trimming, so trailing spaces left inside the cut are also removed.
        /// </summary>
        string ValidateEmailAddress (string _chars) {
            string _text = _chars;

            if (_text.Length > Constants.MAXIMUM_EMAIL_CHARS) {
                _text = _text.Substring (0, Constants.MAXIMUM_EMAIL_CHARS);
            }

            _text = _text.TrimEnd ();

            return _text;
        }

        string ValidatePassword (string _chars) {
            string _text = _chars;

            // Text beyond the maximum is dropped before the strength checks run, so the flags
            // describe the stored password rather than the raw input.
            if (_text.Length > Constants.MAXIMUM_PASSWORD_CHARS) {
                _text = _text.Substring (0, Constants.MAXIMUM_PASSWORD_CHARS);
            }

            CalculatePasswordStrength (_text);

            return _text;
        }

        /// <summary>
        /// Each flag is set separately so the criteria panel can tick them off one by one. For
        /// "abc1!" the lowercase, numeric and special flags are true while the uppercase flag is
        /// false.
        /// </summary>
        void CalculatePasswordStrength (string _password) {
            HasLowercase = hasLowerCase.IsMatch (_password);
            HasUppercase = hasUpperCase.IsMatch (_password);
            HasNumeric = hasNumbers.IsMatch (_password);
            HasSpecialChars = hasSpecialChars.IsMatch (_password);
            HasMinChars = _password.Length >= Constants.MINIMUM_PASSWORD_CHARS;

            // The panel is updated only while the password entry has focus, so setting Password
            // from elsewhere leaves its visibility alone.
            if (PasswordEntry.IsFocused) {
                DisplayPasswordCriteriaPanel = (!HasLowercase || !HasUppercase || !HasNumeric ||
                !HasSpecialChars || !HasMinChars);
            }
        }

        /// <summary>
        /// Applies the same checks as CalculatePasswordStrength but sets no properties; login uses
        /// it to validate without touching the bound flags.
        /// </summary>
        bool IsValidPassword (string _password) {
            return hasLowerCase.IsMatch (_password) && hasUpperCase.IsMatch (_password) && hasNumbers.IsMatch (_password) &&
            hasSpecialChars.IsMatch (_password) && _password.Length >= Constants.MINIMUM_PASSWORD_CHARS;
        }

        void PasswordEntryFocusedUnFocused (object sender, FocusEventArgs e) {
            // Focus shows the panel and losing focus hides it, whatever the criteria state;
            // CalculatePasswordStrength then hides it during typing once every criterion is met.
            DisplayPasswordCriteriaPanel = e.IsFocused ? true : false;
        }

        async void OnTappedViewTermsAndConditions (object sender, EventArgs e) {
            await Utility.ViewURL (Constants.VS_LEGAL);
        }

        /// <summary>
        /// If there is no network, analyticResult stays "Unknown" and the "No Internet" case is not
        /// labelled separately, unlike in registration.
        /// </summary>
        async void HandleLoginClicked (object sender, EventArgs e) {
            string analyticResult = "Unknown";
            string analyticError = null;

            // A password that fails the strength rules is rejected before any network call, under
            // the same message as an invalid email.
            if (Utility.IsValidEmail (Email) && IsValidPassword (Password)) {
                bool hasNetWorkConnection = await HasNetworkConnection ();

                if (hasNetWorkConnection) {
                    hub.Publish (new ProgressEvent (ProgressEvent.ProgressEventEnum.displaySpinner, "Logging in...", -1));

                    AuthResponse authResponse = await AuthService.Login (Email, Password);

                    hub.Publish (new ProgressEvent (ProgressEvent.ProgressEventEnum.dismissSpinner, "", -1));

                    if (!authResponse.Success) {
                        analyticResult = "Error";
                        analyticError = authResponse.ServiceMessage;

                        string responseText = string.Empty;

                        // The service message is lower-cased and matched against known phrases to
                        // choose a friendlier explanation; any other message falls through to a
                        // generic one.
                        if (authResponse.ServiceMessage.ToLower().Contains ("your email address or password is incorrect")) {
                            responseText = "Your email address or password is incorrect.\n\nIf you have not yet registered you will need to create an account before you can log in.\n\nUse 'reset password' on the log in form if you have forgotten your password.";
                        } else if (authResponse.ServiceMessage.ToLower().Contains ("you can not login until you have verified your email")) {
                            responseText = "Your account has not been verified.\n\nPlease verify your account by clicking on the link in the email we sent to you after you registered.\n\nContact us if you require a new verification email.";
                        } else {
                            responseText = "There was an unexpected issue trying to log in.\n\nPlease contact us if you require further support.";
                        }

                        // A support email, with the address and server response filled in, is
                        // composed only when the alert returns true; otherwise the user stays on
                        // the form.
                        if (await ((BaseContentPage) Page).DisplayAlertPopup ("GalveTor", responseText, "Contact Support", "Retry")) {
                            ((BaseContentPage) Page).SendEmail ("User Account Support",
                                "User email: " + Email + "\nServer response: " + authResponse.ServiceMessage);
                        }
                    }

                    if (authResponse.Success) {
                        analyticResult = "Success";
                        // On success the top popup is popped from PopupNavigation rather than
                        // going through OnClose, so the particle canvas and the Page reference are
                        // not reset here.
                        await PopupNavigation.Instance.PopAsync (true);
                    }
                }
            } else {
                analyticResult = "Invalid email address";
                await DisplayAlert ("GalveTor", "Please enter a valid email address and password to log in", "OK");
            }

            AnalyticsManager.RegisterEvent (this, Constants.ANALYTIC_EVENT_PROFILE_USER_LOGIN, new System.Collections.Generic.Dictionary<string,string> {
                { "Result", analyticResult },
                { "Error", analyticError }
            });
        }

        async void HandleForgottenPasswordClicked (object sender, EventArgs e) {
            // The default "Cancelled" is also what gets recorded when there is no network, because
            // that path sets no other label.
            string analyticResult = "Cancelled";
            string analyticError = null;

            // Only the email is needed for a reset; the password field is ignored.
            if (Utility.IsValidEmail (Email)) {
                bool hasNetWorkConnection = await HasNetworkConnection ();

                if (hasNetWorkConnection) {
                    // The user must confirm before any request is sent; declining leaves the
                    // result as "Cancelled".
                    bool okToResetPassword = await DisplayAlert ("Reset password?", "Tap below to request an email with a link to reset your password", "Reset Password", "Cancel");

                    if (okToResetPassword) {
                        hub.Publish (new ProgressEvent (ProgressEvent.ProgressEventEnum.displaySpinner, "Requesting password reset...", -1));

                        // Reset requests go through the SimpleService instance created with this
                        // popup, not through AuthService.
                        var response = await SimpleService.RequestPasswordReset (Email);

                        hub.Publish (new ProgressEvent (ProgressEvent.ProgressEventEnum.dismissSpinner, "", -1));

                        if (response.Success) {
                            analyticResult = "Success";
                            await DisplayAlert ("GalveTor", "Password reset\n\nPlease check your email and click on the link in the email to reset your password", "OK");
                        } else {
                            ((BaseContentPage) Page).AlertSendEmail ("GalveTor", "Password reset failed due to the following:\n\n" + response.ServiceMessage + "\n",
                                "User Account Support",
                                "User email: " + Email + "\nServer response: " + response.ServiceMessage);
                            analyticResult = "Error";
                            analyticError = response.ServiceMessage;
                        }
                    }
                }
            } else {
                analyticResult = "Invalid";
                await DisplayAlert ("GalveTor", "Please enter your email address to reset your password", "OK");
            }

            // Error is null unless the reset request itself failed.
            AnalyticsManager.RegisterEvent (this, Constants.ANALYTIC_EVENT_PROFILE_USER_RESET_PASSWORD, new System.Collections.Generic.Dictionary<string,string> {
                { "Result", analyticResult },
                { "Error", analyticError }
            });
        }

        void OnTappedLogIn (object sender, EventArgs e) {
            // Switching to login also hides the criteria panel through the DisplayLogin setter.
            DisplayLogin = true;
        }

        void OnTappedRegister (object sender, EventArgs e) {
            DisplayLogin = false;
        }

        public double PopupWidthCustom {
            get {
                // Computed fresh on each read as 85% of the main page width, so a main page 400
                // units wide gives 340. The getter never reads the backing field.
                double _width = Application.Current.MainPage.Width / 100 * 85;
                return _width;
            }
            set { SetField (ref _PopupWidthCustom, value); }
        }
    }
}
