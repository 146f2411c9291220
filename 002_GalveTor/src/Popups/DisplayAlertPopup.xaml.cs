/*
 * Shows a modal alert with a title, a message, an accept button and an optional cancel button, and
 * reports the user's choice through an awaitable task. The constructor fills the bound properties,
 * wires both commands to ClosePopUp and then binds the view to itself. ClosePopUp records the
 * choice and pops the popup. Popping triggers OnDisappearing, which completes the task that
 * OnAppearing created. PopupClosedTask is therefore only usable after the popup has appeared.
 */
using Rg.Plugins.Popup.Services;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveTor.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DisplayAlertPopup : BasePopup
    {
        /// <summary>
        /// Stays false unless the OK command ran, so a popup removed by other means reports false.
        /// </summary>
        public bool ReturnValue;
        /// <summary>
        /// Recreated on every appearance, so each showing gets a fresh task and PopupClosedTask is
        /// null until the first appearance.
        /// </summary>
        private TaskCompletionSource<bool> _taskCompletionSource;
        public Task<bool> PopupClosedTask => _taskCompletionSource.Task;

        public ICommand OKCommand { get; protected set; }
        public ICommand CancelCommand { get; protected set; }

        private string _AlertTitle = "GalveTor";
        public string AlertTitle
        {
            get
            {
                return _AlertTitle;
            }
            set
            {
                SetField(ref _AlertTitle, value);
            }
        }

        private string _AlertMessage = string.Empty;
        public string AlertMessage
        {
            get
            {
                return _AlertMessage;
            }
            set
            {
                SetField(ref _AlertMessage, value);
            }
        }

        private string _AccpetButtonText;
        public string AccpetButtonText
        {
            get
            {
                return _AccpetButtonText;
            }
            set
            {
                SetField(ref _AccpetButtonText, value);
            }
        }

        /// <summary>
        /// Taken from the application resources when the popup is constructed, and replaced only if
        /// the constructor receives a hex colour.
        /// </summary>
        private Color _AcceptButtonBackgroundColour = (Color)Application.Current.Resources["VSBlue"];
        public Color AcceptButtonBackgroundColour
        {
            get
            {
                return _AcceptButtonBackgroundColour;
            }
            set
            {
                SetField(ref _AcceptButtonBackgroundColour, value);
            }
        }

        private string _CancelButtonText = string.Empty;
        public string CancelButtonText
        {
            get
            {
                return _CancelButtonText;
            }
            set
            {
                SetField(ref _CancelButtonText, value);
            }
        }

        private bool _DisplayCancelOption;
        public bool DisplayCancelOption
        {
            get
            {
                return _DisplayCancelOption;
            }
            set
            {
                SetField(ref _DisplayCancelOption, value);
            }
        }

        // Constructor        
        public DisplayAlertPopup(string alertTitle, string alertMessage, string acceptButtonText = "OK", string cancelButtonText = null, string accpetButtonColour = null)
        {
            // Input parameters into corresponding properties
            AlertTitle = alertTitle;
            AlertMessage = alertMessage;
            AccpetButtonText = acceptButtonText;

            // If cancel button text is not null, display cancel option
            if (cancelButtonText != null)
            {
                // Supplying any non-null text, even an empty string, shows the cancel button.
                DisplayCancelOption = true;
                CancelButtonText = cancelButtonText;
            }

            // If a custom hex color is input for the accept button, transform into xamarin color and assign it to the corresponding property
            if (accpetButtonColour != null)
            {
                AcceptButtonBackgroundColour = Color.FromHex(accpetButtonColour);
            }

            // Command for the ok button, closes popup and gets result            
            OKCommand = new Command(async () => await ClosePopUp(true));

            // Command for the cancel button, closes popup and gets result            
            CancelCommand = new Command(async () => await ClosePopUp(false));


            // Runs after the properties are set, so the bindings attached below read the final
            // values.
            InitializeComponent();

            // When we are done bind the XAML which is mapped by controls to the CS.
            BindingContext = this;
        }

        private async Task ClosePopUp(bool outputType)
        {
            // Must be set before PopAsync, because the pop leads to OnDisappearing, which reads
            // this value.
            ReturnValue = outputType;
            await PopupNavigation.Instance.PopAsync();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _taskCompletionSource = new TaskCompletionSource<bool>();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // A completion source accepts only one SetResult, and OnAppearing supplies a new one
            // before each later disappearance.
            _taskCompletionSource.SetResult(ReturnValue);
        }

        protected override bool OnBackgroundClicked()
        {
            // Returning false keeps the popup open when its background is tapped, so it closes
            // only through OK or Cancel.
            return false;
        }
    }
}
