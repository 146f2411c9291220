/*
 * Provides one popup for both logging in and registering; DisplayLogin selects the mode. The Email
 * and Password setters clean each value as it is assigned, and every password assignment
 * recomputes the strength flags that drive the criteria panel. The login, register and reset
 * handlers follow the same pattern: validate the input, check connectivity, then wrap the server
 * call in spinner events published on the PubSub hub. They report outcomes through alerts on the
 * host page and record one analytics result per attempt. The host page must be a BaseContentPage,
 * because every alert path casts to it.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Ninject;
using GalveTor.CustomRenderers;
using GalveTor.Models.Entities;
using GalveTor.Services;
using GalveTor.Services.InternetConnectivity;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveTor.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginAndRegisterPopup : BasePopup
    {
        /// <summary>
        /// Held as object but cast to BaseContentPage wherever an alert or support email is shown,
        /// so a page of any other type causes an InvalidCastException on those paths.
        /// </summary>
        private object Page;

        public LoginAndRegisterPopup(object _page, bool _displayLogin)
        {
            Page = _page;
            // Set before InitializeComponent so the mode is already chosen when the bindings first
            // read it; AuthService is resolved from the Ninject kernel.
            DisplayLogin = _displayLogin;
            AuthService = NinjectKernel.Instance.kernel.Get<AuthService>();

            InitializeComponent();

            // Tapping the label switches the password entry between masked and plain text.
            ShowLabel.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => OnLabelClicked()) });

            BindingContext = this;
        }

        /// <summary>
        /// Shared hub used to show and dismiss the progress spinner around each server call.
        /// </summary>
        private readonly PubSub.Hub hub = PubSub.Hub.Default;
        private readonly SimpleService SimpleService = new SimpleService();

        private bool _DisplayPasswordStrengthIndicator;
        public bool DisplayPasswordStrengthIndicator { get { return _DisplayPasswordStrengthIndicator; } set { SetField(ref _DisplayPasswordStrengthIndicator, value); } }

        public AuthService AuthService { get; private set; }

        private string _Email = string.Empty;

        /// <summary>
        /// Every assigned value passes through ValidateEmailAddress, so the stored address is
        /// truncated and end-trimmed. The value must not be null, because its Length is read
        /// without a check.
        /// </summary>
        public string Email { get { return _Email; } set { SetFieldIgnoreEquals(ref _Email, ValidateEmailAddress(value)); } }

        private string _Password = string.Empty;

        /// <summary>
        /// Each assignment truncates the value and recomputes the Has* flags as a side effect, so
        /// the flags always describe the stored password.
        /// </summary>
        public string Password { get { return _Password; } set { SetFieldIgnoreEquals(ref _Password, ValidatePassword(value)); } }

        private bool _BlankPassword;
        private bool _WeakPassword;
        private bool _FairPassword;
        private bool _StrongPassword;

        public bool BlankPassword { get { return _BlankPassword; } set { SetField(ref _BlankPassword, value); } }
        public bool WeakPassword { get { return _WeakPassword; } set { SetField(ref _WeakPassword, value); } }
        public bool FairPassword { get { return _FairPassword; } set { SetField(ref _FairPassword, value); } }
        public bool StrongPassword { get { return _StrongPassword; } set { SetField(ref _StrongPassword, value); } }

        private Regex hasLowerCase = new Regex(@"[a-z]"); // match lower case letters
        private Regex hasUpperCase = new Regex(@"[A-Z]"); // match upper case letters
        private Regex hasNumbers = new Regex(@"[0-9]"); // match numbers
        /// <summary>
        /// [\W_] matches any non-word character or underscore, so a space also counts as a special
        /// character.
        /// </summary>
        private Regex hasSpecialChars = new Regex(@"[\W_]"); // match special characters

        /// <summary>
        /// Written by CalculatePasswordStrength and read by HandleRegisterClicked to decide whether
        /// the password is strong enough.
        /// </summary>
        private bool _HasMinChars;
        private bool _HasNumeric;
        private bool _HasLowercase;
        private bool _HasUppercase;
        private bool _HasSpecialChars;

        public bool HasMinChars { get { return _HasMinChars; } set { SetField(ref _HasMinChars, value); } }
        public bool HasNumeric { get { return _HasNumeric; } set { SetField(ref _HasNumeric, value); } }
        public bool HasLowercase { get { return _HasLowercase; } set { SetField(ref _HasLowercase, value); } }
        public bool HasUppercase { get { return _HasUppercase; } set { SetField(ref _HasUppercase, value); } }
        public bool HasSpecialChars { get { return _HasSpecialChars; } set { SetField(ref _HasSpecialChars, value); } }

        private bool _DisplayPasswordCriteriaPanel;
        private bool _DisplayLogin;

        /// <summary>
        /// Reports false in login mode whatever the stored flag holds, so the criteria panel only
        /// appears while registering.
        /// </summary>
        public bool DisplayPasswordCriteriaPanel { get { return _DisplayPasswordCriteriaPanel && !DisplayLogin; } set { SetField(ref _DisplayPasswordCriteriaPanel, value); } }
        public bool DisplayLogin { get { return _DisplayLogin; } set { SetField(ref _DisplayLogin, value); } }

        #region page event overrides

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        #endregion page event overrides

        public override void OnClose(object sender, EventArgs e)
        {
            base.OnClose(sender, e);

            // Drops the host page reference after the base close handling.
            Page = null;
        }

        #region UI events

        private void OnLabelClicked()
        {
            // The icon shows the other state: the eye-slash while the text is visible, the eye
            // while it is masked.
            if (PasswordEntry.IsPassword)
            {
                PasswordEntry.IsPassword = false;
                ShowLabel.Text = "\uF070"; // Font Awesome regular eye slash
            }
            else
            {
                PasswordEntry.IsPassword = true;
                ShowLabel.Text = "\uF06E"; // Font Awesome regular eye
            }
        }

        private async void OnTappedViewTermsAndConditions(object sender, EventArgs e)
        {
            await Utility.ViewURL(Constants.VS_LEGAL, true);
        }

        /// <summary>
        /// Treats any status other than None as connected. Otherwise it shows a no-connection alert
        /// and returns false, and callers then skip the server call.
        /// </summary>
        public async Task<bool> HasNetworkConnection()
        {
            if (NetworkStability.Current.Status != NetworkStatus.None)
                return true;
            else
            {
                var popup = new DisplayAlertPopup("No Network Connection", "Please check your network connection and try again", "OK");

                await Utility.DisplayPopup(popup, typeof(DisplayAlertPopup), nameof(DisplayAlertPopup), async () => { await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup, false); });

                return false;
            }
        }

        /// <summary>
        /// Checks run in order: email format, then password rules, then connectivity. Every branch
        /// sets auditResult, and a single analytics event is logged at the end whichever path was
        /// taken.
        /// </summary>
        private async void HandleRegisterClicked(object sender, EventArgs e)
        {
            string auditResult = "Unknown";

            if (Utility.IsValidEmail(Email))
            {
                // Uses the flags from the last Password assignment; because the stored password is
                // already truncated, the flags and the length test see the same string.
                if ((HasNumeric) && (HasLowercase) && (HasUppercase) && (HasSpecialChars) && (Password.Length >= Constants.MINIMUM_PASSWORD_CHARS))
                {
                    if (await HasNetworkConnection())
                    {
                        hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displaySpinner, "Registering...", -1f));

                        AuthResponse m = await AuthService.Register(Email, Password);

                        hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner, "", -1f));

                        // There are three outcomes. A failure offers an email to support
                        // containing the server message. A success with an already verified email
                        // just closes the popup. Otherwise the user is told to verify the account,
                        // and the popup closes 250 ms after that alert is dismissed.
                        if (!m.Success)
                        {
                            auditResult = "Failed";

                            ((BaseContentPage)Page).AlertSendEmail("GalveTor", "Registration failed due to the following:\n\n"
                                + m.ServiceMessage + "\n\nIf you need further support, please email us.",
                                "User Account Support", "User email: " + Email + "\nServer response: " + m.ServiceMessage, false);
                        }
                        else if (m.EmailVerified == true)
                        {
                            auditResult = "Success - Already Registered";
                            OnClose(null, null);
                        }
                        else
                        {
                            auditResult = "Success - Registered";

                            await ((BaseContentPage)Page).DisplayAlertPopup("Verify Account", "An email has been sent to:\n\n" + Email + "\n\nPlease open the email and tap on the verify button.\n\nOnce verified, you can log in to your account.", "OK");

                            await Task.Delay(250);

                            OnClose(null, null);
                        }
                    }
                    else
                    {
                        auditResult = "No Internet";
                    }
                }
                else
                {
                    auditResult = "Password Not Strong Enough";

                    // Lists only the rules that fail. For example, Password1 has lowercase,
                    // uppercase and a digit, so only the special-character line is added, plus the
                    // length line if 9 is below MINIMUM_PASSWORD_CHARS.
                    var passwordError = "Password requires the following:\n\n";

                    if (Password.Length < Constants.MINIMUM_PASSWORD_CHARS)
                        passwordError += "• min 8 characters\n";

                    if (!HasLowercase)
                        passwordError += "• lowercase letter\n";

                    if (!HasUppercase)
                        passwordError += "• uppercase letter\n";

                    if (!HasNumeric)
                        passwordError += "• number\n";

                    if (!HasSpecialChars)
                        passwordError += "• special character e.g. ! @ £ % ^ *";

                    await ((BaseContentPage)Page).DisplayAlertPopup("GalveTor", passwordError, "OK");
                }
            }
            else
            {
                auditResult = "Invalid Email Address";
                await ((BaseContentPage)Page).DisplayAlertPopup("GalveTor", "Please enter a valid email address.", "OK");
            }

            AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_PROFILE_SIGN_UP, new Dictionary<string, string> { { "Result", auditResult } });
        }

        private void Handle_Completed(object sender, EventArgs e)
        {
            // Pressing return in the email field moves focus to the password field. Pressing it in
            // the password field submits in the current mode, with null sender and arguments.
            var current = (Entry)sender;

            if (current == EmailEntry)
            {
                // when done with email entry, move to password
                PasswordEntry.Focus();
            }
            if (current == PasswordEntry)
            {
                if (DisplayLogin)
                    HandleLoginClicked(null, null);
                else
                    HandleRegisterClicked(null, null);
            }
        }

        private string ValidateEmailAddress(string _chars)
        {
            var chars = _chars;

            if (chars.Length > Constants.MAXIMUM_EMAIL_CHARS)
                chars = chars.Substring(0, Constants.MAXIMUM_EMAIL_CHARS);

            chars = chars.TrimEnd();

            return chars;
        }

        /// <summary>
        /// Truncates to MAXIMUM_PASSWORD_CHARS but does not trim, so spaces stay part of the
        /// password and count as special characters.
        /// </summary>
        private string ValidatePassword(string _chars)
        {
            var chars = _chars;

            if (chars.Length > Constants.MAXIMUM_PASSWORD_CHARS)
                chars = chars.Substring(0, Constants.MAXIMUM_PASSWORD_CHARS);

            CalculatePasswordStrength(chars);

            return chars;
        }

        private void CalculatePasswordStrength(string _password)
        {
            // All five flags are reassigned on every call, so deleting a character can turn a flag
            // back off.
            HasLowercase = hasLowerCase.IsMatch(_password);
            HasUppercase = hasUpperCase.IsMatch(_password);
            HasNumeric = hasNumbers.IsMatch(_password);
            HasSpecialChars = hasSpecialChars.IsMatch(_password);
            HasMinChars = _password.Length >= Constants.MINIMUM_PASSWORD_CHARS ? true : false;

            // during un-focus with valid password, we should set the password visibility to false yet set it back on if the password entry gains focus
            if (PasswordEntry.IsFocused)
                DisplayPasswordCriteriaPanel = (!(HasLowercase && HasUppercase && HasNumeric && HasSpecialChars && HasMinChars)) ? true : false;
        }

        /// <summary>
        /// Evaluates the same five rules straight from the regexes rather than from the flags; the
        /// login path uses it.
        /// </summary>
        private bool IsValidPassword(string _password)
        {
            if ((hasLowerCase.IsMatch(_password)) && (hasUpperCase.IsMatch(_password)) && (hasNumbers.IsMatch(_password)) && (hasSpecialChars.IsMatch(_password)) && // match lower case letters, upper case letters, numbers and special characters
                (_password.Length >= Constants.MINIMUM_PASSWORD_CHARS))
                return true;
            else
                return false;
        }

        private void PasswordEntryFocusedUnFocused(object sender, FocusEventArgs e)
        {
            // Shows the panel on focus and hides it on unfocus; while the user types,
            // CalculatePasswordStrength narrows this to whether any rule still fails.
            DisplayPasswordCriteriaPanel = (e.IsFocused) ? true : false;
        }

        private async void ViewTermsAndConditions(object sender, EventArgs e)
        {
            AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_VEHICLE_DETAILS_PAGE_ACTION, new Dictionary<string, string> { { "What", "View Terms of Service" } });

            await Utility.ViewURL(Constants.VS_LEGAL, false);
        }

        /// <summary>
        /// Login also requires a password that meets every registration rule. If there is no
        /// connection, analyticResult stays "Unknown" and the event is still logged.
        /// </summary>
        private async void HandleLoginClicked(object sender, EventArgs e)
        {
            string analyticResult = "Unknown";
            string analyticError = null;

            if (Utility.IsValidEmail(Email) && IsValidPassword(Password))
            {
                if (await HasNetworkConnection())
                {
                    hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displaySpinner, "Logging in...", -1f));

                    AuthResponse res = await AuthService.Login(Email, Password);

                    hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner, "", -1f));

                    if (!res.Success)
                    {
                        analyticResult = "Error";
                        analyticError = res.ServiceMessage;

                        string error = string.Empty;

                        // Chooses the user-facing message by matching known phrases in the
                        // lowercased server message; any other text gets the generic message.
                        if (res.ServiceMessage.ToLower().Contains("your email address or password is incorrect"))
                        {
                            error = "Your email address or password is incorrect.\n\n" +
                                "If you have not yet registered you will need to create an account before you can log in.\n\n" +
                                "Use 'reset password' on the log in form if you have forgotten your password.";
                        }
                        else if (res.ServiceMessage.ToLower().Contains("you can not login until you have verified your email"))
                        {
                            error = "Your account has not been verified.\n\n" +
                                "Please verify your account by clicking on the link in the email we sent to you after you registered.\n\n" +
                                "Contact us if you require a new verification email.";
                        }
                        else
                        {
                            error = "There was an unexpected issue trying to log in.\n\n" +
                                "Please contact us if you require further support.";
                        }

                        // A true result means the Contact Support button was chosen, which opens
                        // an email prefilled with the address and the server response.
                        if (await ((BaseContentPage)Page).DisplayAlertPopup("GalveTor", error, "Contact Support", "Retry"))
                        {
                            ((BaseContentPage)Page).SendEmail("User Account Support", "User email: " + Email + "\n" + "Server response: " + res.ServiceMessage);
                        }
                    }

                    if (res.Success)
                    {
                        analyticResult = "Success";

                        // Removes the topmost popup, which is this one while it is showing.
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
                    }
                }
            }
            else
            {
                analyticResult = "Invalid email address";
                await DisplayAlert("GalveTor", "Please enter a valid email address and password to log in", "OK");
            }

            AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_PROFILE_USER_LOGIN, new Dictionary<string, string> { { "Result", analyticResult }, { "Error", analyticError } });
        }

        private async void HandleForgottenPasswordClicked(object sender, EventArgs e)
        {
            // Starts as "Cancelled", so both the no-network path and a declined confirmation are
            // logged with that result.
            string analyticResult = "Cancelled";
            string analyticError = null;

            if (Utility.IsValidEmail(Email))
            {
                if (await HasNetworkConnection())
                {
                    // Asks for confirmation before any request is sent; Cancel leaves the
                    // analytics result unchanged.
                    if (await DisplayAlert("Reset password?", "Tap below to request an email with a link to reset your password", "Reset Password", "Cancel"))
                    {
                        hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displaySpinner, "Requesting password reset...", -1f));

                        GalveTor.Base.BaseServerResponse m = await SimpleService.RequestPasswordReset(Email);

                        hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner, "", -1f));

                        if (m.Success)
                        {
                            analyticResult = "Success";

                            await DisplayAlert("GalveTor", "Password reset\n\nPlease check your email and click on the link in the email to reset your password", "OK");
                        }
                        else
                        {
                            ((BaseContentPage)Page).AlertSendEmail("GalveTor", "Password reset failed due to the following:\n\n"
                                + m.ServiceMessage + "\n", "User Account Support", "User email: " + Email + "\nServer response: " + m.ServiceMessage, false);

                            analyticResult = "Error";
                            analyticError = m.ServiceMessage;
                        }
                    }
                }
            }
            else
            {
                analyticResult = "Invalid";

                await DisplayAlert("GalveTor", "Please enter your email address to reset your password", "OK");
            }

            AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_PROFILE_USER_RESET_PASSWORD, new Dictionary<string, string> { { "Result", analyticResult }, { "Error", analyticError } });
        }

        private void OnTappedLogIn(object sender, EventArgs e)
        {
            // Only the mode flag changes here; the entered email and password are kept when
            // switching between login and register.
            DisplayLogin = true;
        }

        private void OnTappedRegister(object sender, EventArgs e)
        {
            DisplayLogin = false;
        }
        #endregion

        #region combined

        private double _PopupWidthCustom;
        /// <summary>
        /// The getter recomputes the width on every read as 85% of the main page width, for example
        /// 400 / 100 * 85 = 340.
        /// </summary>
        public double PopupWidthCustom { get { return Application.Current.MainPage.Width / 100 * 85; } set { SetField(ref _PopupWidthCustom, value); } }

        #endregion
    }
}
