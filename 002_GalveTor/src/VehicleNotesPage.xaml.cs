using Newtonsoft.Json;
using PCLStorage;
using Plugin.CrossShovePlugin;
using Rg.Plugins.Popup.Extensions;
using Syncfusion.SfListView.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveTor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VehicleNotesPage : BaseContentPage
    {
        private bool _DisplayWarningMessage;
        private bool _DisplayServices;
        private bool _CanEditPurchaseDetails;
        private bool _CanEditSoldDetails;
        private bool _IsCambeltMileageVisible;
        private bool _IsServiceMileageVisible;
        private bool _IsEditingEnabled;
        private bool _DisplayNotesPlaceholder;
        private bool _DisplayNotes;
        private bool _HasPremiumIap;
        private bool _DisplayPadlock;

        private double _ImageWidth;
        private string _CalculatedInsuranceMileageLimit;
        private bool _DisplayCalculatedInsuranceMileageLimit;
        private bool PvdDetailsLoaded = false;
        private bool ManagingVehicleImage;

        public VehicleNotesPage()
        {
            InitializeComponent();
            BindingContext = this;

            GalveTorFunctions.SetStatusBarColours(this);
            GalveTorFunctions.SetShadow(ReminderGrid);
            GalveTorFunctions.SetShadow(CustomReminderGrid);
        }

        #region Properties
        public double ImageWidth
        {
            get { return _ImageWidth; }
            set
            {
                if (_ImageWidth != value)
                {
                    _ImageWidth = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool DisplayPadlock
        {
            get { return _DisplayPadlock; }
            set
            {
                if (_DisplayPadlock != value)
                {
                    _DisplayPadlock = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool DisplayWarningMessage
        {
            get { return _DisplayWarningMessage; }
            set
            {
                if (_DisplayWarningMessage != value)
                {
                    _DisplayWarningMessage = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool DisplayServices
        {
            get { return _DisplayServices; }
            set
            {
                if (_DisplayServices != value)
                {
                    _DisplayServices = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool IsCambeltMileageVisible
        {
            get { return _IsCambeltMileageVisible; }
            set
            {
                if (_IsCambeltMileageVisible != value)
                {
                    _IsCambeltMileageVisible = value;
                    OnPropertyChanged("IsCambeltMileageVisible");
                }
            }
        }

        public bool IsServiceMileageVisible
        {
            get { return _IsServiceMileageVisible; }
            set
            {
                if (_IsServiceMileageVisible != value)
                {
                    _IsServiceMileageVisible = value;
                    OnPropertyChanged("IsServiceMileageVisible");
                }
            }
        }

        public bool IsEditingEnabled
        {
            get { return _IsEditingEnabled; }
            set
            {
                if (_IsEditingEnabled != value)
                {
                    _IsEditingEnabled = value;
                    OnPropertyChanged("IsEditingEnabled");
                }
            }
        }

        public bool CanEditPurchaseDetails
        {
            get { return _CanEditPurchaseDetails; }
            set
            {
                if (_CanEditPurchaseDetails != value)
                {
                    _CanEditPurchaseDetails = value;
                    OnPropertyChanged("CanEditPurchaseDetails");
                }
            }
        }

        public bool CanEditSoldDetails
        {
            get { return _CanEditSoldDetails; }
            set
            {
                if (_CanEditSoldDetails != value)
                {
                    _CanEditSoldDetails = value;
                    OnPropertyChanged("CanEditSoldDetails");
                }
            }
        }

        public bool DisplayNotesPlaceholder
        {
            get { return _DisplayNotesPlaceholder; }
            set
            {
                if (_DisplayNotesPlaceholder != value)
                {
                    _DisplayNotesPlaceholder = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool DisplayNotes
        {
            get { return _DisplayNotes; }
            set
            {
                if (_DisplayNotes != value)
                {
                    _DisplayNotes = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool HasPremiumIap
        {
            get { return _HasPremiumIap; }
            set
            {
                if (_HasPremiumIap != value)
                {
                    _HasPremiumIap = value;
                    OnPropertyChanged("HasPremiumIap");
                }
            }
        }

        public string CalculatedInsuranceMileageLimit
        {
            get { return _CalculatedInsuranceMileageLimit; }
            set
            {
                if (_CalculatedInsuranceMileageLimit != value)
                {
                    _CalculatedInsuranceMileageLimit = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool DisplayCalculatedInsuranceMileageLimit
        {
            get { return _DisplayCalculatedInsuranceMileageLimit; }
            set
            {
                if (_DisplayCalculatedInsuranceMileageLimit != value)
                {
                    _DisplayCalculatedInsuranceMileageLimit = value;
                    OnPropertyChanged();
                }
            }
        }

        #endregion
    }
}
