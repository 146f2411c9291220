/*
 * Shows a vehicle's odometer history as a coloured column chart and a table, with average-mileage
 * comparisons. The constructor creates the collections and subscribes to hub events. A
 * ViewVehicleDetailsEvent stores the vehicle model in Vdm and calls InitialiseMileagePage. That
 * method resets the flags, calls FilterMotData and, when GraphAndTableMotData has entries,
 * rebuilds the graphs and table. Most display properties are getters computed from Vdm, so they
 * refresh only when InitialiseMileagePage raises PropertyChanged for them. A reading whose
 * OdometerOriginal is non-null is treated as kilometres and is converted or compared against
 * averages scaled by a miles-to-kilometres factor.
 */
using Syncfusion.SfChart.XForms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using System.Linq;

namespace GalveTor
{
	public partial class MileageDataPage : BaseContentPage
	{
		/// <summary>
		/// Read from the application resources when the page is constructed, so the "VSBlue" key
		/// must exist by then or the resource lookup throws.
		/// </summary>
		private Color _AverageColour = (Color) Application.Current.Resources["VSBlue"];
		private ObservableCollection<SfGraphEntry> _MileageChartEntry = new ObservableCollection<SfGraphEntry>();
		private ObservableCollection<SfGraphEntry> _AverageMileageChartEntry = new ObservableCollection<SfGraphEntry>();
		private List<Color> _MileageGraphColors = new List<Color>();
		private List<Color> _AverageMileageGraphColors = new List<Color>();

		/// <summary>
		/// A successful source whose Dvsa value is "m2", in any case, always hides the data.
		/// Otherwise data shows only when the filtered list has entries. When the list is non-null
		/// this is the opposite of DisplayWarningMessage; when it is null, both are false.
		/// </summary>
		public bool DisplayData
		{
			get
			{
				// Dvsa must be non-null whenever Success is true, or ToLower throws.
				if (this.Vdm.Sources.Success && this.Vdm.Sources.Dvsa.ToLower().Equals("m2"))
					return false;

				return ((this.GraphAndTableMotData != null) && (GraphAndTableMotData.Count > 0));
			}
		}

		public bool DisplayWarningMessage
		{
			get
			{
				if (this.Vdm.Sources.Success && this.Vdm.Sources.Dvsa.ToLower().Equals("m2"))
					return true;

				return ((this.GraphAndTableMotData != null) && (GraphAndTableMotData.Count == 0));
			}
		}

		private string _AverageMileageStatString;
		/// <summary>
		/// The getter builds the text from Vdm each time. A value passed to the setter is stored in
		/// the backing field but the getter does not read it.
		/// </summary>
		public string AverageMileageStatString
		{
			get
			{
				// When we are using data from MOT and VDM, stats will remain the same, just a change in the change (src).
				string statString;
				// There are four possible texts: motorcycle or car, each in miles or kilometres.
				// Trikes use the motorcycle text. The kilometres wording is chosen when the first
				// MOT entry has an OdometerOriginal.
				if(IsMotorbike || IsTrike)
				{
					statString = "\n\nThis value is calculated using the DfT National Travel Survey for motorcycles which was 4,838 miles per year in 2016.";

					// The Count check guards the [0] index here because this getter does not go
					// through CalculateAverageMileage.
					if (Vdm.VehicleMotData.Count > 0 && Vdm.VehicleMotData[0].OdometerOriginal != null)
					{
						statString = "\n\nThis value is calculated using the DfT National Travel Survey for motorcycles which was 7,740 KMs per year in 2016.";
					}
				}
				else
				{
					statString = "\n\nThis value is calculated using the UK average mileage for cars which was 7,090 miles per year in 2019.";

					if (Vdm.VehicleMotData.Count > 0 && Vdm.VehicleMotData[0].OdometerOriginal != null)
					{
						statString = "\n\nThis value is calculated using the UK average KM for cars which was 11,344 KMs per year in 2019.";
					}
				}
				return statString;
			}
			set => SetField(ref _AverageMileageStatString, value);
		}

		public Color AverageColour
		{
			get => _AverageColour;
			set => SetField(ref _AverageColour, value);
		}

		public ObservableCollection<SfGraphEntry> MileageChartEntry
		{
			get => _MileageChartEntry;
			set => SetField(ref _MileageChartEntry, value);
		}

		public ObservableCollection<SfGraphEntry> AverageMileageChartEntry
		{
			get => _AverageMileageChartEntry;
			set => SetField(ref _AverageMileageChartEntry, value);
		}

		private string _VehicleYear;
		/// <summary>
		/// The vehicle's age in whole years: the first MOT entry's test year minus the registration
		/// year. For example, a 2021 test on a 2015 registration gives "6". The result is empty
		/// when the year does not parse. It can be "0" or negative, because CalculateAverageMileage
		/// still returns true when the test year is not after the registration year.
		/// </summary>
		public string VehicleYear
		{
			get
			{
				string vehicleYear = "";
				if(CalculateAverageMileage(out long mileage, out int year))
				{
					vehicleYear = (Vdm.VehicleMotData[0].TestDate.Year - year).ToString();
				}
				return vehicleYear;
			}
			set => SetField(ref _VehicleYear, value);
		}


		private string _AverageAnnualMileageString;
		/// <summary>
		/// Compares the per-year average from CalculateAverageMileage with the national annual
		/// figure for the vehicle type, scaled by MILES_TO_KMS for kilometre readings. The padded
		/// results are meant to sit inside a sentence. When no full year has passed, mileage stays
		/// 0, so the result is " below average ".
		/// </summary>
		public string AverageAnnualMileageString
		{
			get
			{
				if (CalculateAverageMileage(out long mileage, out int year))
				{
					if (IsMotorbike || IsTrike)
					{
						if (Vdm.VehicleMotData[0].OdometerOriginal != null)
						{
							// Vehicle Data Model (VDM) Source.
							if (mileage > (UK_AVERAGE_MILEAGE_MOTORCYCLE * MILES_TO_KMS))
								return " above average ";
							else if (mileage < (UK_AVERAGE_MILEAGE_MOTORCYCLE * MILES_TO_KMS))
								return " below average ";
							else
								return " is the average ";
						}
						else
						{
							// MOT Test Data Source
							if (mileage > UK_AVERAGE_MILEAGE_MOTORCYCLE)
								return " above average ";
							else if (mileage < UK_AVERAGE_MILEAGE_MOTORCYCLE)
								return " below average ";
							else
								return " is the average ";
						}

					}
					// The motorcycle branch returns on every path, so only cars reach this point.
					if (Vdm.VehicleMotData[0].OdometerOriginal != null)
					{
						// Vehicle Data Model (VDM) Source.
						if (mileage > (UK_AVERAGE_MILEAGE_CAR * MILES_TO_KMS))
							return " above average ";
						else if (mileage < (UK_AVERAGE_MILEAGE_CAR * MILES_TO_KMS))
							return " below average ";
						else
							return " is the average ";
					}
					else
					{
						// MOT Test Data Source
						if (mileage > UK_AVERAGE_MILEAGE_CAR)
							return " above average ";
						else if (mileage < UK_AVERAGE_MILEAGE_CAR)
							return " below average ";
						else
							return " is the average ";
					}
				}
				return "N/A";
			}
			set => SetField(ref _AverageAnnualMileageString, value);
		}

		private double _MileageAboveBelowAverageCalculation;
		/// <summary>
		/// Compares the first MOT odometer reading with the expected total, which is the annual
		/// average times the years since registration, and returns the size of the gap without a
		/// sign. For a car with a MOT-sourced reading O tested 5 years after registration, the
		/// result is O − 5 × UK_AVERAGE_MILEAGE_CAR when O is above that total, and the reverse
		/// subtraction when it is below. The direction of the gap comes from
		/// AverageAnnualMileageString. Returns 0 when CalculateAverageMileage fails.
		/// </summary>
		public double MileageAboveBelowAverageCalculation
		{
			get
			{
				if (CalculateAverageMileage(out long mileage, out int year))
				{
					if (IsMotorbike || IsTrike)
					{
						if (Vdm.VehicleMotData[0].OdometerOriginal != null)
						{
							// Vehicle Data Model (VDM) Source.
							if (Vdm.VehicleMotData[0].Odometer > (UK_AVERAGE_MILEAGE_MOTORCYCLE * MILES_TO_KMS) * ((Vdm.VehicleMotData[0].TestDate.Year) - year))
								return (Vdm.VehicleMotData[0].Odometer - ((UK_AVERAGE_MILEAGE_MOTORCYCLE * MILES_TO_KMS) * ((Vdm.VehicleMotData[0].TestDate.Year) - year)));
							else if (Vdm.VehicleMotData[0].Odometer < (UK_AVERAGE_MILEAGE_MOTORCYCLE * MILES_TO_KMS) * ((Vdm.VehicleMotData[0].TestDate.Year) - year))
								return (((UK_AVERAGE_MILEAGE_MOTORCYCLE * MILES_TO_KMS) * ((Vdm.VehicleMotData[0].TestDate.Year) - year)) - Vdm.VehicleMotData[0].Odometer);
							else
								return (UK_AVERAGE_MILEAGE_MOTORCYCLE * MILES_TO_KMS) * ((Vdm.VehicleMotData[0].TestDate.Year) - year);
						}
						else
						{
							// MOT Test Data Source
							if (Vdm.VehicleMotData[0].Odometer > UK_AVERAGE_MILEAGE_MOTORCYCLE * ((Vdm.VehicleMotData[0].TestDate.Year) - year))
								return (Vdm.VehicleMotData[0].Odometer - (UK_AVERAGE_MILEAGE_MOTORCYCLE * ((Vdm.VehicleMotData[0].TestDate.Year) - year)));
							else if (Vdm.VehicleMotData[0].Odometer < UK_AVERAGE_MILEAGE_MOTORCYCLE * ((Vdm.VehicleMotData[0].TestDate.Year) - year))
								return ((UK_AVERAGE_MILEAGE_MOTORCYCLE * ((Vdm.VehicleMotData[0].TestDate.Year) - year)) - Vdm.VehicleMotData[0].Odometer);
							else
								return (UK_AVERAGE_MILEAGE_MOTORCYCLE * ((Vdm.VehicleMotData[0].TestDate.Year) - year));
						}
					}
					if (Vdm.VehicleMotData[0].OdometerOriginal != null)
					{
						// Vehicle Data Model (VDM) Source.
						if (Vdm.VehicleMotData[0].Odometer > (UK_AVERAGE_MILEAGE_CAR * MILES_TO_KMS) * ((Vdm.VehicleMotData[0].TestDate.Year) - year))
							return (Vdm.VehicleMotData[0].Odometer - ((UK_AVERAGE_MILEAGE_CAR * MILES_TO_KMS) * ((Vdm.VehicleMotData[0].TestDate.Year) - year)));
						else if (Vdm.VehicleMotData[0].Odometer < (UK_AVERAGE_MILEAGE_CAR * MILES_TO_KMS) * ((Vdm.VehicleMotData[0].TestDate.Year) - year))
							return (((UK_AVERAGE_MILEAGE_CAR * MILES_TO_KMS) * ((Vdm.VehicleMotData[0].TestDate.Year) - year)) - Vdm.VehicleMotData[0].Odometer);
						else
							return (UK_AVERAGE_MILEAGE_CAR * MILES_TO_KMS) * ((Vdm.VehicleMotData[0].TestDate.Year) - year);
					}
					else
					{
						// MOT Test Data Source
						if (Vdm.VehicleMotData[0].Odometer > UK_AVERAGE_MILEAGE_CAR * ((Vdm.VehicleMotData[0].TestDate.Year) - year))
							return (Vdm.VehicleMotData[0].Odometer - (UK_AVERAGE_MILEAGE_CAR * ((Vdm.VehicleMotData[0].TestDate.Year) - year)));
						else if (Vdm.VehicleMotData[0].Odometer < UK_AVERAGE_MILEAGE_CAR * ((Vdm.VehicleMotData[0].TestDate.Year) - year))
							return ((UK_AVERAGE_MILEAGE_CAR * ((Vdm.VehicleMotData[0].TestDate.Year) - year)) - Vdm.VehicleMotData[0].Odometer);
						else
							return (UK_AVERAGE_MILEAGE_CAR * ((Vdm.VehicleMotData[0].TestDate.Year) - year));
					}
				}
				return 0;
			}
			set => SetField(ref _MileageAboveBelowAverageCalculation, value);
		}

		private string _AverageAnnualMileage;
		/// <summary>
		/// Despite its name, this is the expected total to date rather than a yearly figure: years
		/// since registration times the annual average, for example 6 × UK_AVERAGE_MILEAGE_CAR for
		/// a car tested 6 years after registration. It is formatted with thousands separators and
		/// no decimals.
		/// </summary>
		public string AverageAnnualMileage
		{
			get
			{
				if(CalculateAverageMileage(out long mileage, out int year))
				{
					if (IsMotorbike || IsTrike)
					{
						if (Vdm.VehicleMotData[0].OdometerOriginal != null)
						{
							return string.Format("{0:N0}", ((Vdm.VehicleMotData[0].TestDate.Year) - year) * (UK_AVERAGE_MILEAGE_MOTORCYCLE * MILES_TO_KMS));
						}
						else
						{
							return string.Format("{0:N0}", ((Vdm.VehicleMotData[0].TestDate.Year) - year) * UK_AVERAGE_MILEAGE_MOTORCYCLE);
						}
						
					}
					else
					{
						if (Vdm.VehicleMotData[0].OdometerOriginal != null)
						{
							return string.Format("{0:N0}", ((Vdm.VehicleMotData[0].TestDate.Year) - year) * (UK_AVERAGE_MILEAGE_CAR * MILES_TO_KMS));
						}
						else
						{
							return string.Format("{0:N0}", ((Vdm.VehicleMotData[0].TestDate.Year) - year) * UK_AVERAGE_MILEAGE_CAR);
						}
					}
				}
				return "N/A";
			}

			set => SetField(ref _AverageAnnualMileage, value);
		}

		private string _MilesOrKmsString;
		/// <summary>
		/// The leading space lets the unit follow a number directly. This is the one display getter
		/// that checks Vdm for null.
		/// </summary>
		public string MilesOrKmsString
		{
			get
			{
				if (Vdm != null && Vdm.VehicleMotData.Count > 0 && Vdm.VehicleMotData[0].OdometerOriginal != null)
				{
					return " KMs";
				}
				return " miles";
			}
			set => SetField(ref _MilesOrKmsString, value);
		}
		public bool IsMilesAndKms
		{
			get
			{
				return this.Vdm.VehicleDetails.MotMilesAndKms;
			}
		}
        private RangeObservableCollection<MileageTableData> _TableData;
        public RangeObservableCollection<MileageTableData> TableData
		{
			get => _TableData;
			set => SetField(ref _TableData, value);
		}

		/// <summary>
		/// This is the shared source for both the graph and the table. Each entry pairs a MOT
		/// reading (GraphMotData) with an IsSalvage flag.
		/// </summary>
		private RangeObservableCollection<GraphData> GraphAndTableMotData;
		/// <summary>
		/// InitMileageTable sets this on a negative difference and InitMileageGraph sets it on an
		/// odometer drop; neither clears it. Only InitialiseMileagePage resets it, so it stays true
		/// until the next vehicle is loaded.
		/// </summary>
		private bool _MileageDiscrepancy;
		public bool MileageDiscrepancy
		{
			get => _MileageDiscrepancy;
			set => SetField(ref _MileageDiscrepancy, value);
		}

		private bool _DisplayMileageDataInisightsPanel;
		public bool DisplayMileageDataInisightsPanel
		{
			get => _DisplayMileageDataInisightsPanel;
			set => SetField(ref _DisplayMileageDataInisightsPanel, value);
		}

		private bool _DisplaySalvagePanel;
		public bool DisplaySalvagePanel
		{
			get => _DisplaySalvagePanel;
			set => SetField(ref _DisplaySalvagePanel, value);
		}

		/// <summary>
		/// Returns true whenever MOT data exists and the registration year parses, even if mileage
		/// stays 0. Mileage stays 0 when the first test year is not after the registration year, or
		/// when the integer division gives 0. Example: 45,000 over 2021 − 2015 = 6 years gives
		/// 7,500, and 10 over 20 years gives 0. A true result also means VehicleMotData has at
		/// least one entry, which callers rely on when they read index 0.
		/// </summary>
		private bool CalculateAverageMileage(out long mileage, out int year)
		{
			year = 0;
			mileage = 0;
			bool isRegYear = false;
			if (Vdm != null && Vdm.VehicleMotData.Count > 0)
			{
				isRegYear = int.TryParse(Vdm.VehicleDetails.Year, out int regYear);
				if (isRegYear)
				{
					year = regYear;
					long testYears = (Vdm.VehicleMotData[0].TestDate.Year) - regYear;
					if (testYears > 0)
					{
						// Long division truncates the fraction, so the average is rounded down to
						// a whole number.
						long result = Vdm.VehicleMotData[0].Odometer / testYears;
						if (result > 0)
						{
							mileage = result;
						}
					}
				}
			}
			return isRegYear;
		}

		/// <summary>
		/// "N/A" appears only when the data or the year is missing; a successful call can still
		/// show "0".
		/// </summary>
		public string AverageMileage
		{
			get
			{
				if (CalculateAverageMileage(out long mileage, out int year))
				{
					return string.Format("{0:N0}", mileage);
				}
				return "N/A";
			}
		}

		/// <summary>
		/// With one row, this shows that row's odometer. With more rows, it shows the largest
		/// NumericDifference; row 0 always has a difference of 0, so the result is never negative.
		/// For example, differences 0, +8,000, −500 and +12,000 give "12,000". Each difference is
		/// in its own row's unit.
		/// </summary>
		public string LargestMileage
		{
			get
			{
				if (TableData.Count == 1)
				{
					double numericOdometer = TableData[0].NumericOdometer;
					return string.Format("{0:N0}", numericOdometer);
				}
				else if (TableData.Count > 1)
				{
					double largestDifference = TableData[0].NumericDifference;
					for (int i = 0; i < TableData.Count; i++)
					{
						if (TableData[i].NumericDifference > largestDifference)
						{
							largestDifference = TableData[i].NumericDifference;
						}
					}
					return string.Format("{0:N0}", largestDifference);
				}
				return "N/A";
			}
		}

		/// <summary>
		/// Both collections are created first so getters such as LargestMileage and DisplayData
		/// never see null. Setting BindingContext to the page makes the XAML bind to these
		/// properties.
		/// </summary>
		public MileageDataPage()
        {            
            GraphAndTableMotData = new RangeObservableCollection<GraphData>();
            TableData = new RangeObservableCollection<MileageTableData>();            
            InitializeComponent();
            hub.Subscribe<ViewVehicleDetailsEvent>(this, HandleViewVehicleDetailsEvent);
            hub.Subscribe<ToggleVehicleInGarageEvent>(this, HandleToggleVehicleInGarageEvent);
			BindingContext = this; 
        }

		/// <summary>
		/// Every ViewVehicleDetailsEvent replaces Vdm and rebuilds the whole page.
		/// </summary>
		private void HandleViewVehicleDetailsEvent(ViewVehicleDetailsEvent viewVehicleDetailsEvent)
		{
			this.Vdm = viewVehicleDetailsEvent.VelmeVikModel;
			this.InitialiseMileagePage();
		}

		/// <summary>
		/// The flags are reset before the builders run because the builders only ever set
		/// MileageDiscrepancy to true. TableData is cleared even when there is no data, so rows
		/// from a previous vehicle do not remain.
		/// </summary>
		public void InitialiseMileagePage()
		{
			this.OnPropertyChanged(nameof(IsInGarage));
            this.OnPropertyChanged(nameof(IsInArchive));
			this.OnPropertyChanged(nameof(TapTextIsVisible));

			DisplayMileageDataInisightsPanel = false;
			DisplaySalvagePanel = false;		
            MileageDiscrepancy = false;
            FilterMotData();

			TableData.Clear();
			if (GraphAndTableMotData.Count > 0)
			{
				this.InitMileageGraph();
                this.InitAverageMileageGraph();
                this.InitMileageTable();
			}

			// Shows the panel when salvage was checked and at least one salvage result exists. The
			// OR keeps true any value set since the reset above.
			this.DisplaySalvagePanel = this.DisplaySalvagePanel || (Vdm.IsVehicleSalvageChecked && Vdm.VdmSalvageResults != null && Vdm.VdmSalvageResults.SalvageResult.Count > 0);
			this.DisplayMileageDataInisightsPanel = (Vdm.VehicleMotData.Count > 0);

			// These computed getters hold no stored values, so bindings re-read them only after
			// these notifications.
			this.OnPropertyChanged(nameof(DisplayWarningMessage));
			this.OnPropertyChanged(nameof(DisplayData));
			this.OnPropertyChanged(nameof(LargestMileage));
			this.OnPropertyChanged(nameof(AverageMileage));
			this.OnPropertyChanged(nameof(MilesOrKmsString));
            this.OnPropertyChanged(nameof(AverageAnnualMileage));
            this.OnPropertyChanged(nameof(AverageMileageStatString));
            this.OnPropertyChanged(nameof(AverageAnnualMileageString));
            this.OnPropertyChanged(nameof(MileageAboveBelowAverageCalculation));
            this.OnPropertyChanged(nameof(VehicleYear));
			this.OnPropertyChanged(nameof(TableData));
        }

        /// <summary>
        /// Adds one row per entry with the change from the previous entry. When the two readings
        /// are in different units, the difference is expressed in the current row's unit. With the
        /// current reading C in kilometres and the previous reading P in miles, (C / K − P) × K
        /// equals C − P × K kilometres. In the reverse case it equals C − P / K miles. Here K is
        /// Constants.MILES_TO_KMS.
        /// </summary>
        public void InitMileageTable()
        {
            if (Vdm != null)
            {
                for (int i = 0; i < GraphAndTableMotData.Count; i++)
                {
                    DateTime testDate = GraphAndTableMotData[i].GraphMotData.TestDate;
                    long odometer = GraphAndTableMotData[i].GraphMotData.Odometer;
                    double difference;
                    if (i > 0
                        && GraphAndTableMotData[i].GraphMotData.OdometerOriginal != null
                        && GraphAndTableMotData[i - 1].GraphMotData.OdometerOriginal == null)
                    {
                        difference = GraphAndTableMotData[i].GraphMotData.Odometer / Constants.MILES_TO_KMS - GraphAndTableMotData[i - 1].GraphMotData.Odometer;
                        difference = difference * Constants.MILES_TO_KMS;
                    }
                    else if (i > 0
                        && GraphAndTableMotData[i].GraphMotData.OdometerOriginal == null
                        && GraphAndTableMotData[i - 1].GraphMotData.OdometerOriginal != null)
                    {
						difference = GraphAndTableMotData[i].GraphMotData.Odometer * Constants.MILES_TO_KMS - GraphAndTableMotData[i - 1].GraphMotData.Odometer;
						difference = difference / Constants.MILES_TO_KMS;
                    }
                    else
                    {
                        difference = (i > 0) ? (GraphAndTableMotData[i].GraphMotData.Odometer - GraphAndTableMotData[i - 1].GraphMotData.Odometer) : 0;
                    }
                    
                    string differenceFormatted = "";
                    string odometerFormatted = "";
                    // A non-zero difference is shown as a signed absolute value with no decimals;
                    // for example, −1,234.6 becomes "-1,235". Row 0 stays blank, and a later zero
                    // shows "+0".
                    if (difference != 0)
                    {
                        differenceFormatted = String.Format("{0:N0}", Math.Abs(difference));
						if (difference < 0)
						{
							differenceFormatted = differenceFormatted.Insert(0, "-");
							MileageDiscrepancy = true;
						}
						else
						{
							differenceFormatted = differenceFormatted.Insert(0, "+");
						}
                    }
					else if (i > 0)
					{
						differenceFormatted = differenceFormatted.Insert(0, "+0");
					}
                    odometerFormatted = String.Format("{0:N0}", odometer);
                    // The left padding right-aligns the odometer and difference text in fixed
                    // widths. Longer text is not cut.
                    odometerFormatted = odometerFormatted.PadLeft(8);

                    bool isKms = false;
                    // Rows are flagged as kilometres only for vehicles whose history mixes miles
                    // and kilometres. Otherwise IsKMs stays false even for kilometre readings.
                    if (Vdm.VehicleDetails.MotMilesAndKms)
                    {
                        isKms = GraphAndTableMotData[i].GraphMotData.OdometerOriginal != null;
                    }

                    TableData.Add(new MileageTableData() {
                        TestDate = String.Format("{0:dd MMM yyyy}", testDate),
                        Odometer = odometerFormatted,
                        NumericOdometer = GraphAndTableMotData[i].GraphMotData.Odometer,
                        Difference = differenceFormatted.PadLeft(10),
                        NumericDifference = difference,
                        IsKMs = isKms,
                        IsSalvage = GraphAndTableMotData[i].IsSalvage,
                        IsMot = !GraphAndTableMotData[i].IsSalvage,
                        TestNumber = GraphAndTableMotData[i].GraphMotData.MotNumber
                    });
                }
            }
        }

        /// <summary>
        /// Before comparing, each kilometre reading is converted to miles by dividing by
        /// Constants.MILES_TO_KMS. For example, 15,000 km after 10,000 miles counts as a drop only
        /// if 15,000 / Constants.MILES_TO_KMS is below 10,000. Entry 0 is never a drop.
        /// </summary>
        private bool IsOdometerDrop(int i)
        {
            if (i == 0)
                return false;
            double current = GraphAndTableMotData[i].GraphMotData.Odometer;
            double previous = GraphAndTableMotData[i - 1].GraphMotData.Odometer;
            if (GraphAndTableMotData[i].GraphMotData.OdometerOriginal != null)
                current = current / Constants.MILES_TO_KMS;
            if (GraphAndTableMotData[i - 1].GraphMotData.OdometerOriginal != null)
                previous = previous / Constants.MILES_TO_KMS;
            return current < previous;
        }

        /// <summary>
        /// The entries, colours and series are cleared first so that a second call replaces the
        /// chart rather than adding to it.
        /// </summary>
        private void InitMileageGraph()
		{
			MileageChartEntry.Clear();
			MileageGraphColors.Clear();
			MileageChart.Series.Clear();

            // Interval 1 gives every column its own label. AxisLabelsIntersectAction.None keeps
            // overlapping labels instead of hiding or wrapping them.
            CategoryAxis primaryAxis = new CategoryAxis
            {
				Interval = 1,
                LabelRotationAngle = -45,
                LabelStyle =
                {
                    TextColor = Color.FromHex("#616161"),
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 9
                },
                LabelsIntersectAction = AxisLabelsIntersectAction.None
            };

            MileageChart.PrimaryAxis = primaryAxis;

            NumericalAxis secondaryAxis = new NumericalAxis()
            {
                RangePadding = NumericalPadding.Round,
                LabelRotationAngle = -45,
                LabelStyle =
                {
                    TextColor = Color.FromHex("#616161"),
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 9
                }
            };

            MileageChart.SecondaryAxis = secondaryAxis;

			ColumnSeries mySeries = new ColumnSeries();
			
			// The loop fills the colour list alongside the entries, one colour per entry in the
			// same order, and that list becomes the series brushes. The kilometre flag is never
			// set for entry 0.
			for (int i = 0; i < GraphAndTableMotData.Count; i++)
			{
				bool odometerDrop = IsOdometerDrop(i);
				if (odometerDrop)
				{
					MileageDiscrepancy = true;
				}
				MileageGraphColors.Add(GetColorValues(i,
					odometerDrop,
					i > 0 && GraphAndTableMotData[i].GraphMotData.OdometerOriginal != null,
					GraphAndTableMotData[i].IsSalvage));
				// The label is only the test year, so two tests in the same year give two columns
				// with the same label. The odometer is stored as formatted text.
				MileageChartEntry.Add(new SfGraphEntry(GraphAndTableMotData[i].GraphMotData.TestDate.Year.ToString(), String.Format("{0:N0}", GraphAndTableMotData[i].GraphMotData.Odometer)));                
			}

			// The tooltip shows the Year above a thin white line, with the Odometer below it.
			DataTemplate myDataTemplate = new DataTemplate(() =>
			{
				StackLayout titleLayout = new StackLayout
				{
					Orientation = StackOrientation.Vertical
				};
				Label title = new Label()
				{
					TextColor = Color.White,
					FontAttributes = FontAttributes.Bold,
					FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
					HorizontalTextAlignment = TextAlignment.Center
				};
				title.SetBinding(Label.TextProperty, new Binding("Year"));
				BoxView boxView = new BoxView()
				{
					HeightRequest = 1,
					BackgroundColor = Color.White,
					Margin = new Thickness(0, 2, 0, 2)
				};
				Label label = new Label()
				{
					TextColor = Color.White,
					FontAttributes = FontAttributes.Bold,
					FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
					HorizontalTextAlignment = TextAlignment.Center
				};
				label.SetBinding(Label.TextProperty, "Odometer");

				titleLayout.Children.Add(title);
				titleLayout.Children.Add(boxView);
				titleLayout.Children.Add(label);
				return titleLayout;
			});

			mySeries.TooltipTemplate = myDataTemplate;
            mySeries.EnableTooltip = true;
			mySeries.Width = 0.9;
			mySeries.XBindingPath = "Year";
			mySeries.YBindingPath = "Odometer";
			mySeries.ItemsSource = MileageChartEntry;

			mySeries.ColorModel.Palette = ChartColorPalette.Custom;
			mySeries.ColorModel.CustomBrushes = MileageGraphColors;

			MileageChart.Series.Add(mySeries);
		}
	}
}
