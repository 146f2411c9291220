/*
 * Shows a popup describing how much detailed spec data is available for a vehicle, and reports
 * whether the user confirmed it. The constructor derives display flags and the cancel button's
 * text and colour from the availability object, then binds the view to the popup itself. The OK
 * and Cancel commands store a boolean in ReturnValue and pop the popup. When it disappears, that
 * value completes PopupClosedTask. Its completion source is created each time the popup appears,
 * so callers await it only after the popup is shown.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Rg.Plugins.Popup.Services;

namespace GalveTor.Popups
{
    public partial class DetailedVehicleSpecPopup : BasePopup
    {
        public bool ReturnValue;
        /// <summary>
        /// Replaced on every OnAppearing, so PopupClosedTask belongs to the current showing. It is
        /// null before the first appearance.
        /// </summary>
        TaskCompletionSource<bool> _taskCompletionSource;
        public Task<bool> PopupClosedTask { get { return _taskCompletionSource.Task; } }

        #region Commands
        public ICommand OKCommand { get; protected set; }

        public ICommand CancelCommand { get; protected set; }
        
        #endregion

        #region Private Properties
        private VehicleCheckDvsAvailability _DvsAvailability;
        public VehicleCheckDvsAvailability DvsAvailability
        {
            get
            {
                return _DvsAvailability;

            }
            set
            {
                this.SetField(ref _DvsAvailability, value);
            }
        }
        /// <summary>
        /// The constructor switches this to the blue resource when the vehicle has no data.
        /// </summary>
        private Color _CancelButtonColour = (Color)Application.Current.Resources["VSGreen"];
        public Color CancelButtonColour
        {
            get
            {
                return _CancelButtonColour;

            }
            set
            {
                this.SetField(ref _CancelButtonColour, value);
            }
        }
        private string _CancelButtonText = "Cancel";
        public string CancelButtonText
        {
            get
            {
                return _CancelButtonText;
            }
            set
            {
                this.SetField(ref _CancelButtonText, value);
            }
        }
        private bool _DisplayListOfDataItems;
        public bool DisplayListOfDataItems
        {
            get
            {
                return _DisplayListOfDataItems;
            }
            set
            {
                this.SetField(ref _DisplayListOfDataItems, value);
            }
        }
        private bool _NoDataAvailableForVehicle;
        public bool NoDataAvailableForVehicle
        {
            get
            {
                return _NoDataAvailableForVehicle;
            }
            set
            {
                this.SetField(ref _NoDataAvailableForVehicle, value);
            }
        }
        #endregion

        public DetailedVehicleSpecPopup(VehicleCheckDvsAvailability _dvsAvailability)
        {
            DvsAvailability = _dvsAvailability;
            // Too few fields or missing tyre data still shows the item list. These flags are
            // independent of the no-data check below, so both can be set.
            if (DvsAvailability.NotEnoughFields || DvsAvailability.NoTyreData)
            {
                DisplayListOfDataItems = true;
            }
            // For these vehicles the cancel button is relabelled "OK" and turned blue, but it
            // still runs CancelCommand and so returns false.
            if (DvsAvailability.Motorhome || DvsAvailability.Motorcycle || DvsAvailability.TooOld || DvsAvailability.UnableToDetermine)
            {
                NoDataAvailableForVehicle = true;
                CancelButtonText = "OK";
                CancelButtonColour = (Color)Application.Current.Resources["VSBlue"];
            }
            OKCommand = new Command(async() => await ClosePopUp(true));

            CancelCommand = new Command(async() => await ClosePopUp(false));

            InitializeComponent();

            // Set after InitializeComponent so the XAML bindings resolve against this popup's own
            // properties.
            BindingContext = this; 
        }
        

        async Task ClosePopUp(bool outputType)
        {
            // Must be set before PopAsync, because popping triggers OnDisappearing, which reads it
            // to complete PopupClosedTask.
            ReturnValue = outputType;
            await PopupNavigation.Instance.PopAsync(true);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _taskCompletionSource = new TaskCompletionSource<bool>();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Completes the awaited task with the value from whichever command ran. Without a
            // command, ReturnValue keeps its previous value, which is false initially.
            _taskCompletionSource.SetResult(ReturnValue);
        }

        protected override bool OnBackgroundClicked()
        {
            // Returning false keeps the popup open when the background is tapped, so only the
            // commands close it.
            return false;
        }

        #region Popup Size
        
        
        private double _PopupWidthCustom;
        public double PopupWidthCustom
        {
            get
            {
                // Computed on each read as 85% of the main page width; for example, a width of 400
                // gives 340.
                return (Application.Current.MainPage.Width / 100 * 85);

            }
            set
            {
                this.SetField(ref _PopupWidthCustom, value);
            }
        }
        #endregion
    }
}
