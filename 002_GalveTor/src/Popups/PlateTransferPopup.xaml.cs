/*
 * Copies one vehicle's personal data to another vehicle in the garage, with the target chosen from
 * a list of compatible vehicles. The constructor filters Vehicles against FromVdm into
 * FilteredVehicles. OnAppearing then preselects the only match, or disables the transfer when
 * there are no matches. Tapping a row makes it the single selected target, and a confirmed
 * transfer copies data into the matching entry of Vehicles. Callers learn the outcome by awaiting
 * PopupClosedTask, which completes with ReturnValue when the popup disappears.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Newtonsoft.Json;
using GalveTor.Controls;
using GalveTor.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Extensions;

namespace GalveTor.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlateTransferPopup : BasePopup
    {
        /// <summary>
        /// Stays false unless ClosePopUp sets it, and its value at disappearance becomes the result
        /// of PopupClosedTask.
        /// </summary>
        public bool ReturnValue;
        private TaskCompletionSource<Boolean> _taskCompletionSource;
        
        public Task<bool> PopupClosedTask
        {
            get
            {
                // The source is created in OnAppearing, so read this task only after the popup has
                // appeared; each appearance replaces the source.
                return _taskCompletionSource.Task;
            }
        }

        public ICommand OKCommand { get; protected set; }
        public ICommand CancelCommand { get; protected set; }

        RangeObservableCollection<VelmeVikModel> _Vehicles = new RangeObservableCollection<VelmeVikModel>();
        public RangeObservableCollection<VelmeVikModel> Vehicles
        {
            get => _Vehicles;
            set => SetField(ref _Vehicles, value);
        }

        RangeObservableCollection<VelmeVikModel> _FilteredVehicles = new RangeObservableCollection<VelmeVikModel>();
        public RangeObservableCollection<VelmeVikModel> FilteredVehicles
        {
            get => _FilteredVehicles;
            set => SetField(ref _FilteredVehicles, value);
        }

        VelmeVikModel _FromVdm;
        public VelmeVikModel FromVdm
        {
            get => _FromVdm;
            set => SetField(ref _FromVdm, value);
        }

        VelmeVikModel _TargetVdm;
        public VelmeVikModel TargetVdm
        {
            get => _TargetVdm;
            set => SetField(ref _TargetVdm, value);
        }

        public PlateTransferPopup(VelmeVikModel _fromVdm, RangeObservableCollection<VelmeVikModel> _vehicles)
        {
            FromVdm = _fromVdm;
            Vehicles = _vehicles;
            FilterVehicles();

            OKCommand = new Command(async () =>
            {
                await ClosePopUp(true);
            });

            CancelCommand = new Command(async () =>
            {
                await ClosePopUp(false);
            });

            InitializeComponent();
            BindingContext = this;
        }

        /// <summary>
        /// Each read builds a new template whose cells show a registration plate with make, model
        /// and year, with the plate colour following the item's IsSelected value through the
        /// IsSelectedResult converter.
        /// </summary>
        public DataTemplate CompatibleVehicleTemplate => new DataTemplate(() =>
        {
            RegistrationPlate plate = new RegistrationPlate();
            plate.SetValue(View.MarginProperty, new Thickness(0, 2, 0, 2));
            plate.SetBinding(RegistrationPlate.RegistrationProperty, "VehicleDetails.Registration");

            object isSelectedConverter;
            // The converter is looked up in this popup's resources first and then in the
            // application's; if neither has it, the binding gets no converter.
            if (!Resources.TryGetValue("IsSelectedResult", out isSelectedConverter))
            {
                Application.Current.Resources.TryGetValue("IsSelectedResult", out isSelectedConverter);
            }
            plate.SetBinding(RegistrationPlate.PlateColourProperty, new Binding("IsSelected", converter: isSelectedConverter as IValueConverter));

            plate.SetBinding(RegistrationPlate.MakeProperty, "VehicleDetails.Make");
            plate.SetBinding(RegistrationPlate.ModelProperty, "VehicleDetails.Model");
            plate.SetBinding(RegistrationPlate.YearProperty, "VehicleDetails.Year");
            plate.SetValue(RegistrationPlate.DisplayDetailsProperty, true);

            return new ViewCell { View = plate };
        });

        async Task ClosePopUp(bool outputType)
        {
            // ReturnValue is set before the pop, so it already holds the choice when
            // OnDisappearing completes the task.
            ReturnValue = outputType;
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _taskCompletionSource = new TaskCompletionSource<bool>();
            // A single match is selected automatically; when there are several, TargetVdm stays
            // null until a row is tapped.
            if (FilteredVehicles.Count > 0)
            {
                if (FilteredVehicles.Count == 1)
                {
                    TargetVdm = FilteredVehicles[0];
                    TargetVdm.IsSelected = true;
                }
            }
            else
            {
                // With no matches, the transfer button and the list are turned off and the user is
                // told why.
                TransferButton.IsEnabled = false;
                CompatibleVehiclesList.IsVisible = false;
                DisplayAlert("GalveTor", "There are no compatible vehicles to copy data to", "OK");
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Completes PopupClosedTask with the current ReturnValue, which is still false if
            // ClosePopUp never ran.
            _taskCompletionSource.SetResult(ReturnValue);
        }


        protected override bool OnBackgroundClicked()
        {
            // Returns false, unlike the drawer and marketing popups, which return true here.
            return false;
        }

        private void FilterVehicles()
        {
            String[] from_makeArray;
            String fromMake;
            String[] target_makeArray;
            String targetMake;

            // A vehicle is compatible when its registration differs from the source's and it
            // shares the source's registration month and year, model year and base make. The
            // second alternative drops only the day test, so the registration day does not have to
            // match.
            foreach (VelmeVikModel vdm in Vehicles)
            {

                // The base make is the first word, cut at its first hyphen; for example, "Abc-Def
                // Ghi" gives "Abc", which also matches "Abc Def".
                from_makeArray = FromVdm.VehicleDetails.Make.Split(' ');
                fromMake = from_makeArray[0];
                fromMake = fromMake.Split('-')[0];

                target_makeArray = vdm.VehicleDetails.Make.Split(' ');
                targetMake = target_makeArray[0];
                targetMake = targetMake.Split('-')[0];
                
                if (!vdm.VehicleDetails.Registration.Equals(FromVdm.VehicleDetails.Registration)
                    && vdm.VehicleDetails.DateOfRegistration.Day.Equals(FromVdm.VehicleDetails.DateOfRegistration.Day)
                    && vdm.VehicleDetails.DateOfRegistration.Month.Equals(FromVdm.VehicleDetails.DateOfRegistration.Month)
                    && vdm.VehicleDetails.DateOfRegistration.Year.Equals(FromVdm.VehicleDetails.DateOfRegistration.Year)
                    && targetMake.Equals(fromMake)
                    && vdm.VehicleDetails.Year.Equals(FromVdm.VehicleDetails.Year)
                    || (!vdm.VehicleDetails.Registration.Equals(FromVdm.VehicleDetails.Registration)
                && vdm.VehicleDetails.DateOfRegistration.Month.Equals(FromVdm.VehicleDetails.DateOfRegistration.Month)
                && vdm.VehicleDetails.DateOfRegistration.Year.Equals(FromVdm.VehicleDetails.DateOfRegistration.Year)
                && targetMake.Equals(fromMake)
                && vdm.VehicleDetails.Year.Equals(FromVdm.VehicleDetails.Year))
                
                )
                {
                    FilteredVehicles.Add(vdm);
                    continue;
                }
            }
        }

        void OnTapped(object sender, EventArgs e)
        {
            TargetVdm = (VelmeVikModel)((ItemTappedEventArgs)e).Item;
            // Every item is cleared first, so at most one row is selected.
            foreach (VelmeVikModel vdm in FilteredVehicles)
            {
                vdm.IsSelected = false;
            }

            TargetVdm.IsSelected = true;
            // Raising a collection change redraws the list, so the plate colours bound to
            // IsSelected update; the ListView's own selection is then cleared.
            FilteredVehicles.FireCollectionChanged();
            ((ListView)sender).SelectedItem = null;
        }

        async void OnTransfer(System.Object sender, System.EventArgs e)
        {

            String analyticResult = "Unknown";
            if (TargetVdm == null)
            {
                analyticResult = "No Vehicle Selected";
                await DisplayAlert("GalveTor", "Please select a vehicle from the compatible vehicles list to copy data to", "OK");
            }
            else
            {
                if (await DisplayAlert("GalveTor", "Are you sure you want to copy data from " + FromVdm.VehicleDetails.Registration + " to " + TargetVdm.VehicleDetails.Registration + " ?\n\nThis action cannot be un-done", "Transfer", "Cancel"))
                {
                    AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_GARAGE_PLATE_TRANSFER);

                    analyticResult = "Transfer Success";

                    // The target is looked up in Vehicles by registration, so the data lands on
                    // the garage's own entry for that vehicle.
                    VelmeVikModel targetVDM = Vehicles.FirstOrDefault<VelmeVikModel>(vdm => vdm.VehicleDetails.Registration.Equals(TargetVdm.VehicleDetails.Registration));

                    // A JSON round trip gives the target its own copy of the personal data instead
                    // of sharing the source's object.
                    targetVDM.PVD = JsonConvert.DeserializeObject<PersonalVelmeVikModel>(JsonConvert.SerializeObject(FromVdm.PVD));
                    if (targetVDM.PVD.Photos.Count > 0)
                    {
                        // FirstPhoto is reset to the first copied photo when there is at least
                        // one.
                        targetVDM.PVD.FirstPhoto = targetVDM.PVD.Photos[0];
                    }

                    // Check data, the detailed spec (with extended data then marked unavailable)
                    // and salvage results are carried over only when the source has them.
                    if (FromVdm.IsVehicleChecked)
                    {
                        targetVDM.AddVehicleIAPData(FromVdm.LatestCheck);
                    }
                    if (FromVdm?.DetailedVehicleSpec?.Other?.GalveTorInternalSource != null)
                    {
                        targetVDM.IsExtendedAvailable = false;
                        targetVDM.DetailedVehicleSpec = FromVdm.DetailedVehicleSpec;                        
                    }

                    if (FromVdm.VdmSalvageResults?.Vrm != null)
                    {
                        targetVDM.VdmSalvageResults = FromVdm.VdmSalvageResults;
                    }

                    await DisplayAlert("GalveTor", "Plate transfer complete.", "OK");

                    await ClosePopUp(true);
                }
                else
                {
                    analyticResult = "Transfer Cancelled";
                }
            }
            
            // Runs on every path and records No Vehicle Selected, Transfer Success or Transfer
            // Cancelled; a success also logs the same event without a result beforehand.
            AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_GARAGE_PLATE_TRANSFER, new System.Collections.Generic.Dictionary<string, string> { { "Result", analyticResult } });
        }
    }
}
