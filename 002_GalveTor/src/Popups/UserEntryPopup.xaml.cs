/*
 * Asks the user for one line of text in an Rg.Plugins popup and returns it through a task. The
 * constructor fills the bound display properties and wires the OK and Cancel commands. Both
 * commands run ClosePopUp, which sets ReturnValue and pops the page. OnAppearing creates a fresh
 * TaskCompletionSource and OnDisappearing completes it with ReturnValue, so PopupClosedTask can
 * only be read once the popup has appeared. Every write to ReturnValue is first cleaned by
 * ValidateReturnValue.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveTor.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserEntryPopup : BasePopup
    {
        private string _ReturnValue;
        public string ReturnValue
        {
            get { return _ReturnValue; }
            set
            {
                // Stores the cleaned value, so a null turns into an empty string. The
                // SubmitButtonEnabled change is raised here because its getter is derived from
                // ReturnValue.
                SetFieldIgnoreEquals(ref _ReturnValue, (string)ValidateReturnValue(value));
                OnPropertyChanged(nameof(SubmitButtonEnabled));
            }
        }

        private bool _SubmitButtonEnabled;
        public bool SubmitButtonEnabled
        {
            // Computed from ReturnValue each time it is read, so the backing field and setter
            // never change the result.
            get { return ReturnValue != null && ReturnValue.Length > 0; }
            set { SetField(ref _SubmitButtonEnabled, value); }
        }

        TaskCompletionSource<string> _taskCompletionSource;

        public Task<string> PopupClosedTask
        {
            get { return _taskCompletionSource.Task; }
        }

        public ICommand OKCommand { get; protected set; }
        public ICommand CancelCommand { get; protected set; }

        private string _AlertTitle = "GalveTor";
        public string AlertTitle
        {
            get { return _AlertTitle; }
            set { SetField(ref _AlertTitle, value); }
        }

        private string _AlertMessage = "";
        public string AlertMessage
        {
            get { return _AlertMessage; }
            set { SetField(ref _AlertMessage, value); }
        }

        private string _CustomPlaceholder = "";
        public string CustomPlaceholder
        {
            get { return _CustomPlaceholder; }
            set { SetField(ref _CustomPlaceholder, value); }
        }

        private int _CustomLength = 100;
        public int CustomLength
        {
            get { return _CustomLength; }
            set { SetField(ref _CustomLength, value); }
        }

        private Keyboard _CustomKeyboard = Keyboard.Default;
        public Keyboard CustomKeyboard
        {
            get { return _CustomKeyboard; }
            set { SetField(ref _CustomKeyboard, value); }
        }

        private string _AcceptButtonText;
        public string AcceptButtonText
        {
            get { return _AcceptButtonText; }
            set { SetField(ref _AcceptButtonText, value); }
        }

        public UserEntryPopup(string alertTitle, string alertMessage, string placeholder, string initialValue, int length, Keyboard keyboard, string acceptButtonText)
        {
            AlertTitle = alertTitle;
            AlertMessage = alertMessage;
            CustomPlaceholder = placeholder;
            CustomLength = length;
            CustomKeyboard = keyboard;
            AcceptButtonText = acceptButtonText;

            // Only an exact empty string skips the assignment; a null initial value is still
            // assigned and becomes an empty string.
            if (initialValue != string.Empty)
            {
                // This runs after CustomLength is assigned, so truncation uses the caller's length
                // instead of the default of 100.
                ReturnValue = initialValue;
            }

            OKCommand = new Command(async () => 
            {
                await ClosePopUp(ReturnValue); 
            });

            CancelCommand = new Command(async () =>
            {
                await ClosePopUp(null); 
            });

            InitializeComponent();
            // Binds the XAML to this instance's own properties and commands.
            BindingContext = this;
        }

        private object ValidateReturnValue(string value)
        {
            string ReturnString = string.Empty;
            if (value != null)
            {
                // Removes only space characters, not tabs or newlines, and then cuts the text to
                // CustomLength. For example, "ab cd" with a length of 3 becomes "abcd" and then
                // "abc".
                ReturnString = Regex.Replace(value, " ", string.Empty);
                if (ReturnString.Length > CustomLength)
                {
                    ReturnString = ReturnString.Substring(0, CustomLength);
                }
            }
            return ReturnString;
        }

        private async Task ClosePopUp(string outputType)
        {
            // Cancel passes null, but the setter turns it into an empty string, so a cancelled
            // popup completes its task with "" rather than null.
            ReturnValue = outputType;
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _taskCompletionSource = new TaskCompletionSource<string>();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Completes the awaited task with whatever ReturnValue holds when the page leaves.
            _taskCompletionSource.SetResult(ReturnValue);
        }

        protected override bool OnBackgroundClicked()
        {
            // Returning false means a tap on the background does not close the popup.
            return false;
        }
    }
}
