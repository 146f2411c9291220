/*
 * Builds a demonstration page that shows either a sample vehicle history check or a sample salvage
 * check, filled with fixed placeholder values. The constructor creates the three models, fills
 * them through the two init methods, then loads the XAML and binds the page to itself so the XAML
 * reads these public properties. A caller then picks the sample with SetCheckType, which switches
 * the two display flags, adjusts the basic or advanced fields, and raises change notifications so
 * the bound view refreshes.
 */
using System;
using Xamarin.Essentials;

namespace GalveTor
{
    public partial class ExampleVehicleCheckPage : BaseContentPage
    {            
        /// <summary>
        /// Receives the filled vehicle check through AddVehicleIAPData at the end of
        /// InitExampleVehicleCheck.
        /// </summary>
        private VelmeVikModel _ExampleVdm;
        public VelmeVikModel ExampleVdm 
        { 
            get => _ExampleVdm;
            set => SetField(ref _ExampleVdm, value);
        }

        private VehicleCheck _ExampleVehicleCheck;
        public VehicleCheck ExampleVehicleCheck 
        { 
            get => _ExampleVehicleCheck;
            set => SetField(ref _ExampleVehicleCheck, value);
        }

        /// <summary>
        /// Its SalvageResult list is replaced by InitExampleSalvageCheck with a single sample
        /// entry.
        /// </summary>
        private SalvageResults _ExampleSalvageCheck;
        public SalvageResults ExampleSalvageCheck
        {
            get => _ExampleSalvageCheck;
            set => SetField(ref _ExampleSalvageCheck, value);
        }

        //Flags to show the right view in the xaml
        private bool _DisplayExampleVehicleCheck;
        /// <summary>
        /// Both display flags keep the default false until SetCheckType runs. BASIC and ADVANCED
        /// turn this one on, and SALVAGE turns it off.
        /// </summary>
        public bool DisplayExampleVehicleCheck
        {
            get => _DisplayExampleVehicleCheck;
            set => SetField(ref _DisplayExampleVehicleCheck, value);
        }

        private bool _DisplayExampleSalvageCheck;
        public bool DisplayExampleSalvageCheck
        {
            get => _DisplayExampleSalvageCheck;
            set => SetField(ref _DisplayExampleSalvageCheck, value);
        }

        /// <summary>
        /// The order matters: the models must exist before the init methods dereference them, and
        /// the data is filled before InitializeComponent so the first binding pass already sees it.
        /// </summary>
        public ExampleVehicleCheckPage()
        {
            ExampleVdm = new VelmeVikModel();
            ExampleVehicleCheck = new VehicleCheck();
            ExampleSalvageCheck = new SalvageResults();

            // Must run after ExampleVdm is assigned, because it ends by passing the check to that
            // model.
            InitExampleVehicleCheck();
            InitExampleSalvageCheck();

            InitializeComponent();
            
            BindingContext = this;
        }

        /// <summary>
        /// For example, BASIC sets IsBasicCheck true and Finance.IsIncluded false, and shows the
        /// vehicle view. SALVAGE leaves the vehicle check fields as they were and only swaps the
        /// flags. Any other enum value changes nothing but still raises the two notifications.
        /// </summary>
        public void SetCheckType(VehicleCheckTypeEnum vehicleCheckType)
        {
            switch (vehicleCheckType)
            {
                case VehicleCheckTypeEnum.BASIC:
                    ExampleVehicleCheck.IsBasicCheck = true;
                    ExampleVehicleCheck.IsAdvancedCheck = false;
                    // Overrides the true value set in InitExampleVehicleCheck, so a basic sample
                    // hides the finance section that ADVANCED restores.
                    ExampleVehicleCheck.Finance.IsIncluded = false;
                    DisplayExampleVehicleCheck = true;
                    DisplayExampleSalvageCheck = false;
                    break;
                case VehicleCheckTypeEnum.ADVANCED:
                    ExampleVehicleCheck.IsBasicCheck = false;
                    ExampleVehicleCheck.IsAdvancedCheck = true;
                    ExampleVehicleCheck.Finance.IsIncluded = true;
                    DisplayExampleVehicleCheck = true;
                    DisplayExampleSalvageCheck = false;
                    break;
                case VehicleCheckTypeEnum.SALVAGE:
                    DisplayExampleVehicleCheck = false;
                    DisplayExampleSalvageCheck = true;
                    break;
            }

            // The switch edits nested values directly on the existing objects rather than through
            // the page's setters. These calls make bindings re-read ExampleVehicleCheck and
            // ExampleVdm. ExampleSalvageCheck is not notified here.
            this.OnPropertyChanged("ExampleVehicleCheck");
            this.OnPropertyChanged("ExampleVdm");
        }

        /// <summary>
        /// Clears the selection after a row is chosen, so the list keeps no highlighted item.
        /// Assumes the sender is a ListView.
        /// </summary>
        private void ClearCell(object sender, EventArgs e)
        {
            var mylist = sender as Xamarin.Forms.ListView;
            mylist.SelectedItem = null;
        }

        /// <summary>
        /// Fills the check as a failing result with most risk sections raised. It relies on the
        /// nested objects and detail lists of a new VehicleCheck being non-null, since it writes
        /// into them without creating them.
        /// </summary>
        private void InitExampleVehicleCheck()
        {
            ExampleVehicleCheck.IsFail = true;
            ExampleVehicleCheck.IsPass = false;
            ExampleVehicleCheck.IsWarn = false;
            ExampleVehicleCheck.VendorDateOfCheck = DateTime.Now;

            ExampleVehicleCheck.Stolen.IsStolen = true;
            ExampleVehicleCheck.Stolen.Police.IsStolen = true;
            ExampleVehicleCheck.Stolen.Police.CreationDate = DateTime.Now;
            ExampleVehicleCheck.Stolen.Miaftr.IsStolen = true;
            ExampleVehicleCheck.Stolen.Miaftr.TheftDate = DateTime.Now;

            ExampleVehicleCheck.WrittenOff.IsWrittenOff = true;
            ExampleVehicleCheck.WrittenOff.Details.Add(new VehicleCheckWrittenOffDetail
            {
                LossDate = DateTime.Now,
                Vrm = "FAKE1",
                WrittenOffCategory = "D",
                HasDamageIndicatorInformation = true,
                Indicator_CauseOfDamage = "A"
            });

            ExampleVehicleCheck.Scrapped.IsScrapped = true;
            ExampleVehicleCheck.Scrapped.ScrappedDate = DateTime.Now;

            ExampleVehicleCheck.Unscrapped.IsUnscrapped = true;

            // The import date is filled even though IsImported is false.
            ExampleVehicleCheck.Imported.IsImported = false;
            ExampleVehicleCheck.Imported.ImportedDate = DateTime.Now;

            ExampleVehicleCheck.Exported.IsExported = true;
            ExampleVehicleCheck.Exported.ExportedDate = DateTime.Now;

            ExampleVehicleCheck.QPlate = false;

            ExampleVehicleCheck.VicInspected.HasVicTestResult = true;
            ExampleVehicleCheck.VicInspected.TestDate = DateTime.Now;
            ExampleVehicleCheck.VicInspected.VicTestResult = false;

            ExampleVehicleCheck.ColourChange.IsChanged = true;
            ExampleVehicleCheck.ColourChange.OriginalColourCode = "Green";
            ExampleVehicleCheck.ColourChange.LastColourCode = "Silver";
            ExampleVehicleCheck.ColourChange.DateLastChanged = DateTime.Now;
            ExampleVehicleCheck.ColourChange.QtyChanges = 1;

            ExampleVehicleCheck.PlateChange.IsChanged = true;
            // The change count is stored on its own and is not derived from Details, so it reads 5
            // while only two plate entries are added below.
            ExampleVehicleCheck.PlateChange.QtyChanges = 5;
            ExampleVehicleCheck.PlateChange.Details.Add(new VehicleCheckPlateDetail
            {
                DateOfTransfer = DateTime.Now.AddYears(-2),
                DateOfTransferOffForDisplay = DateTime.Now,
                DateOfTransferOff = DateTime.Now.AddYears(-4),
                DateOfTransferOn = DateTime.Now.AddYears(-5),
                DateOfTransferOnForDisplay = DateTime.Now,
                Vrm = "FAKE2"
            });
            ExampleVehicleCheck.PlateChange.Details.Add(new VehicleCheckPlateDetail
            {
                DateOfTransfer = DateTime.Now.AddYears(-4),
                DateOfTransferOffForDisplay = DateTime.Now,
                DateOfTransferOff = DateTime.Now.AddYears(-1),
                DateOfTransferOn = DateTime.Now.AddYears(-2),
                DateOfTransferOnForDisplay = DateTime.Now,
                Vrm = "FAKE3"
            });

            ExampleVehicleCheck.DetailedInfo.PreviousKeepersInformation.HasPreviousKeepers = true;
            ExampleVehicleCheck.DetailedInfo.PreviousKeepersInformation.QtyPreviousKeepers = 3;
            // All dates are relative to now. The previous owner bought the car 4 years 5 months
            // ago and sold it 2 years 6 months ago, the same moment the current owner acquired it.
            ExampleVehicleCheck.DetailedInfo.PreviousKeepersInformation.PreviousOwnerBoughtDate = DateTime.Now.AddYears(-4).AddMonths(-5);
            ExampleVehicleCheck.DetailedInfo.PreviousKeepersInformation.PreviousOwnerSoldDate = DateTime.Now.AddYears(-2).AddMonths(-6);
            ExampleVehicleCheck.DetailedInfo.PreviousKeepersInformation.CurrentOwnerAquireDate = DateTime.Now.AddYears(-2).AddMonths(-6);
            ExampleVehicleCheck.DetailedInfo.PreviousKeepersInformation.V5cLogBookDate = DateTime.Now;

            ExampleVehicleCheck.DetailedInfo.BasicInformation.EngineNumber = "123456";
            ExampleVehicleCheck.DetailedInfo.BasicInformation.VinEndsWith = "X1234";

            // Finance starts as included, which matches the ADVANCED case. SetCheckType switches
            // it off for BASIC.
            ExampleVehicleCheck.Finance.IsIncluded = true;
            ExampleVehicleCheck.Finance.IsOutstanding = true;
            ExampleVehicleCheck.Finance.Details.Add(new VehicleCheckFinanceDetail
            {
                AgreementDate = DateTime.Now,
                AgreementNumber = "ABC123",
                AgreementTerm = 5,
                AgreementType = "Hire Purchase",
                ContactNumber = "01234 567890",
                DateOfTransaction = DateTime.Now,
                FinanceCompany = "Example Finance",
                VehicleDescription = "Example Vehicle"
            });
            ExampleVehicleCheck.Finance.IsWarningMessages = true;

            // Called last so the model receives the check only after every field and detail list
            // above has been set.
            ExampleVdm.AddVehicleIAPData(ExampleVehicleCheck);
        }

        /// <summary>
        /// Builds a salvage sample with one auction record dated now.
        /// </summary>
        private void InitExampleSalvageCheck()
        {
            ExampleSalvageCheck.DateOfCheck = DateTime.Now;
            // Assigning a fresh list discards any entries the SalvageResults constructor may have
            // created, so exactly one result is shown.
            ExampleSalvageCheck.SalvageResult = new System.Collections.Generic.List<SalvageResult>();
            ExampleSalvageCheck.SalvageResult.Add(new SalvageResult
            {
                DriveType = "2 AXLE RIGID BODY",
                ExternalUrl = "",
                Fuel = "PETROL",
                ImageCount = 10,
                Location = "CHESTER",
                Mileage = "57826",
                SaleDate = DateTime.Now,
                TransmissionType = "MANUAL",
                Vin = "12345",
                Vrm = "FAKE 1",
                Category = "CAT D",
                Cc = "1600 CC",
                Description = "Damage to vehicle is front end with minor dents and scratches.  Airbags are deployed.",
                Make = "Example",
                Model = "Example",
                Year = 2019
            });
        }
    }
}
