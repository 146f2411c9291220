/*
 * Works out, from the vehicle details in Vdm, the values a vehicle tax page binds to: whether and
 * where to show an emissions graph, which registration period and fuel group applies, whether the
 * vehicle is historic-exempt, and a letter band. Most getters recompute from Vdm.VehicleDetails on
 * every read. The setters of those computed properties only pass a value through SetField into a
 * backing field that their getter never reads. DisplayEmissions, the registration-period flags and
 * VedBand all depend on IsNotHistoricExempt, and EmissionsGraphMarker depends on
 * DisplayEmissionsGraph. VedBand also tints the matching band row and, on an exception, sets
 * DisplayErrorMessage.
 */
using System;
using GalveTor.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Text.RegularExpressions;
using PubSub;
using System.Linq;

namespace GalveTor
{
    public partial class VehicleTaxPage : BaseContentPage
    {
		/// <summary>
		/// Unlike most properties below, this getter returns the field that its setter stores
		/// through SetField.
		/// </summary>
		public string TotalCostSinglePaymentTwelveMonthsPrem
		{
			get { return _TotalCostSinglePaymentTwelveMonthsPrem; }
			set { SetField(ref this._TotalCostSinglePaymentTwelveMonthsPrem, value); }
		}

		/// <summary>
		/// VedBand sets this to true when working out the band throws.
		/// </summary>
		public bool DisplayErrorMessage
		{
			get { return _DisplayErrorMessage; }
			set { SetField(ref this._DisplayErrorMessage, value); }
		}

		/// <summary>
		/// Strips every run of non-digits from CO2Emissions and parses what is left, so "132 g/km"
		/// gives 132 and true, while "1.5" becomes "15". A string with no digits leaves an empty
		/// string and returns false. A null string makes Regex.Replace throw.
		/// </summary>
		bool GetEmissionsFigureFromString(out int emissions)
		{
			return int.TryParse(Regex.Replace(Vdm.VehicleDetails.CO2Emissions, "[^0-9]+", string.Empty), out emissions);
		}

		public bool DisplayEmissionsGraph
		{
			get
			{
				// Stays false when no figure parses, so a missing emissions value hides the graph.
				bool displayEmissionsGraph = false;

				if (GetEmissionsFigureFromString(out int emissionsFigure))
				{
					if (emissionsFigure.Equals(0)) // this shouldn't be possible, if the emissions figure doesn't exist we shouldn't show the graph, the only time this would be zero is that
					{                              // the emissions are stored as 0 ** BUT ** the vehicle is electric or has no engine, otherwise we show the error message for VED
						// A zero figure hides the graph unless the fuel text contains "ELEC" in
						// any case or the cylinder capacity is zero or less.
						if (!(Vdm.VehicleDetails.Fuel.ToUpper().Contains("ELEC") || Vdm.VehicleDetails.CylinderCapacity <= 0))
						{
							displayEmissionsGraph = false;
						}
						else
						{
							displayEmissionsGraph = true;
						}
					}
					else
					{
						displayEmissionsGraph = true;
					}
				}

				return displayEmissionsGraph;
			}
			// Stores the value only; the getter above ignores it and recomputes.
			set { SetField(ref this._DisplayEmissionsGraph, value); }
		}

		public int EmissionsGraphMarker
		{
			get
			{
				// Index 0 is also returned when the graph is hidden, so a binding always gets a
				// usable position.
				int emissionsMarkerIndex = 0;

				if (!DisplayEmissionsGraph)
				{
					// do nothing, we don't want the page to crash
				}
				else if (GetEmissionsFigureFromString(out int emissions))
				{
					// Buckets the figure into seven positions; for example 150 falls in 141–165
					// and gives 3.
					if (emissions <= 100)
					{
						emissionsMarkerIndex = 0;
					}
					else if (emissions >= 101 && emissions <= 120)
					{
						emissionsMarkerIndex = 1;
					}
					else if (emissions >= 121 && emissions <= 140)
					{
						emissionsMarkerIndex = 2;
					}
					else if (emissions >= 141 && emissions <= 165)
					{
						emissionsMarkerIndex = 3;
					}
					else if (emissions >= 166 && emissions <= 185)
					{
						emissionsMarkerIndex = 4;
					}
					else if (emissions >= 186 && emissions <= 225)
					{
						emissionsMarkerIndex = 5;
					}
					else if (DateTime.Compare(Vdm.VehicleDetails.DateOfRegistration, new DateTime(2006, 03, 23)) < 0)
					{
						emissionsMarkerIndex = 5;
					}
					else
					{
						// 226+
						emissionsMarkerIndex = 6;
					}
				}

				return emissionsMarkerIndex;
			}

			set { SetField(ref this._EmissionsGraphMarker, value); }
		}

		public bool DisplayEmissions
		{
			get
			{
				bool display = false;
				// Needs all three: registration on or after the cutoff, IsCar, and not
				// historic-exempt.
				if (DateTime.Compare(Vdm.VehicleDetails.DateOfRegistration, new DateTime(2001, 3, 1)) >= 0 && IsCar && IsNotHistoricExempt)
				{
					display = true;
				}

				return display;
			}
			set { SetField(ref this._DisplayEmissions, value); }
		}

		public bool IsHistoricExempt
        {
			get
			{
				bool exempt = false;

				// An unparseable Year counts as not exempt.
				if (int.TryParse(Vdm.VehicleDetails.Year, out int manufacturedYear))
				{
					// Before AprilExemptDate is reached, the year threshold is one lower. A
					// vehicle built in the year just before ManufacturedExemptDate.Year therefore
					// becomes exempt only once the current date passes AprilExemptDate.
					if (DateTime.Compare(DateTime.Now, AprilExemptDate) >= 0)
					{
						if (manufacturedYear < ManufacturedExemptDate.Year)
						{
							exempt = true;
						}
					}
					else
					{
						if (manufacturedYear < ManufacturedExemptDate.Year - 1)
						{
							exempt = true;
						}
					}
				}

				return exempt;
			}
        }

		// for historic exempt - this is just opposite to exempt
		public bool IsNotHistoricExempt
        {
			get { return !IsHistoricExempt; }
			set { SetField(ref this._IsNotHistoricExempt, value); }
        }

		// this is the same for everything
		public bool IsRegisteredPreMarch2001
		{
			get
			{
				bool isPreMarch = false;
				// Unlike the two later periods, this one does not check IsCar.
				if (DateTime.Compare(Vdm.VehicleDetails.DateOfRegistration, new DateTime(2001, 3, 1)) < 0 && IsNotHistoricExempt)
				{
					isPreMarch = true;
				}
				return isPreMarch;
			}
		}

		public bool IsRegisteredMarch2001ToMarch2017
		{
			get
			{
				bool isMarchToMarch = false;
				if (DateTime.Compare(Vdm.VehicleDetails.DateOfRegistration, new DateTime(2001, 3, 1)) >= 0 && DateTime.Compare(Vdm.VehicleDetails.DateOfRegistration, new DateTime(2017, 4, 1)) < 0 && IsNotHistoricExempt)
				{
					// Takes the value of IsCar, so a non-car inside the date range still gives
					// false.
					isMarchToMarch = IsCar;
				}

				return isMarchToMarch;
			}

			set
			{
				SetField(ref _IsRegisteredMarch2001ToMarch2017, value);
			}
		}

		public bool IsRegisteredPostApril2017
		{
			get
			{
				bool isPostApril2017 = false;
				// The end of the previous period is this same cutoff, used exclusively there and
				// inclusively here, so the two ranges do not overlap.
				if (DateTime.Compare(Vdm.VehicleDetails.DateOfRegistration, new DateTime(2017, 4, 1)) >= 0 && IsNotHistoricExempt)
				{
					isPostApril2017 = IsCar;
				}

				return isPostApril2017;
			}

			set
			{
				SetField(ref _IsRegisteredPostApril2017, value);
			}
		}

		public bool IsRegisteredPreApril2017
		{
			// Being the inverse, this is also true for historic-exempt vehicles and non-cars,
			// since IsRegisteredPostApril2017 is false for them.
			get { return !IsRegisteredPostApril2017; }
			set { SetField(ref this._IsRegisteredPreApril2017, value); }
		}

		public bool IsPetrolDiesel //this should only return true if rate = year + fuel type
		{
			get
			{
				// The match ignores case but must be exact, so "Petrol" matches while "Petrol
				// Hybrid" does not.
				return Vdm.VehicleDetails.Fuel.ToUpper().Equals("PETROL") || Vdm.VehicleDetails.Fuel.ToUpper().Equals("DIESEL");
			}
		}//IsPetrolDiesel

		public bool IsNotPetrolDiesel //this should only return true if rate = year + emissions
		{
			get { return !IsPetrolDiesel; }
		}

		public bool IsDiesel
		{
			get { return Vdm.VehicleDetails.Fuel.ToUpper().Equals("DIESEL"); }
		}//IsDiesel

		public bool IsAlternative
		{
			// True for any fuel that is neither petrol nor diesel and is not counted by
			// IsElectric.
			get { return !IsPetrolDiesel && !IsElectric; }
		}

		public string VedBand
		{
			get
			{
				// "N/A" is returned when the vehicle is outside the middle registration period,
				// when the CO2 text contains "NOT" in any case, or when no figure parses.
				string band = "N/A";

				try
				{
					if (IsRegisteredMarch2001ToMarch2017 && !Vdm.VehicleDetails.CO2Emissions.ToUpper().Contains("NOT"))
					{
						// Negative when the registration date is before the cutoff, which the
						// first band test depends on.
						int plus2006 = DateTime.Compare(Vdm.VehicleDetails.DateOfRegistration, new DateTime(2006, 3, 23));
						string co2Emissions = Regex.Replace(Vdm.VehicleDetails.CO2Emissions, "[^0-9]+", string.Empty);
						int co2EmissionsFigure = 0;
						if (int.TryParse(co2Emissions, out co2EmissionsFigure))
						{
							// Checked before the plain ranges, so an early registration above 225
							// gets K rather than L or M. For example, 240 gives K for an early
							// registration and L otherwise.
							if (co2EmissionsFigure > 225 && plus2006 < 0)
							{
								band = "K";
								// Each band tints the four cells of its own row with a
								// semi-transparent colour. The same colour is shared by pairs of
								// neighbouring bands.
								VED_K_COL_1.BackgroundColor = Color.FromHex("#80f57624");
								VED_K_COL_2.BackgroundColor = Color.FromHex("#80f57624");
								VED_K_COL_3.BackgroundColor = Color.FromHex("#80f57624");
								VED_K_COL_3A.BackgroundColor = Color.FromHex("#80f57624");
							}
							else if (co2EmissionsFigure <= 100)
							{
								band = "A";
								VED_A_COL_1.BackgroundColor = Color.FromHex("#8035b656");
								VED_A_COL_2.BackgroundColor = Color.FromHex("#8035b656");
								VED_A_COL_3.BackgroundColor = Color.FromHex("#8035b656");
								VED_A_COL_3A.BackgroundColor = Color.FromHex("#8035b656");
							}
							else if (co2EmissionsFigure >= 101 && co2EmissionsFigure <= 110)
							{
								band = "B";
								VED_B_COL_1.BackgroundColor = Color.FromHex("#8050bf4e");
								VED_B_COL_2.BackgroundColor = Color.FromHex("#8050bf4e");
								VED_B_COL_3.BackgroundColor = Color.FromHex("#8050bf4e");
								VED_B_COL_3A.BackgroundColor = Color.FromHex("#8050bf4e");
							}
							else if (co2EmissionsFigure >= 111 && co2EmissionsFigure <= 120)
							{
								band = "C";
								VED_C_COL_1.BackgroundColor = Color.FromHex("#8050bf4e");
								VED_C_COL_2.BackgroundColor = Color.FromHex("#8050bf4e");
								VED_C_COL_3.BackgroundColor = Color.FromHex("#8050bf4e");
								VED_C_COL_3A.BackgroundColor = Color.FromHex("#8050bf4e");
							}
							else if (co2EmissionsFigure >= 121 && co2EmissionsFigure <= 130)
							{
								band = "D";
								VED_D_COL_1.BackgroundColor = Color.FromHex("#8090d33c");
								VED_D_COL_2.BackgroundColor = Color.FromHex("#8090d33c");
								VED_D_COL_3.BackgroundColor = Color.FromHex("#8090d33c");
								VED_D_COL_3A.BackgroundColor = Color.FromHex("#8090d33c");
							}
							else if (co2EmissionsFigure >= 131 && co2EmissionsFigure <= 140)
							{
								band = "E";
								VED_E_COL_1.BackgroundColor = Color.FromHex("#8090d33c");
								VED_E_COL_2.BackgroundColor = Color.FromHex("#8090d33c");
								VED_E_COL_3.BackgroundColor = Color.FromHex("#8090d33c");
								VED_E_COL_3A.BackgroundColor = Color.FromHex("#8090d33c");
							}
							else if (co2EmissionsFigure >= 141 && co2EmissionsFigure <= 150)
							{
								band = "F";
								VED_F_COL_1.BackgroundColor = Color.FromHex("#80c1c622");
								VED_F_COL_2.BackgroundColor = Color.FromHex("#80c1c622");
								VED_F_COL_3.BackgroundColor = Color.FromHex("#80c1c622");
								VED_F_COL_3A.BackgroundColor = Color.FromHex("#80c1c622");
							}
							else if (co2EmissionsFigure >= 151 && co2EmissionsFigure <= 165)
							{
								band = "G";
								VED_G_COL_1.BackgroundColor = Color.FromHex("#80c1c622");
								VED_G_COL_2.BackgroundColor = Color.FromHex("#80c1c622");
								VED_G_COL_3.BackgroundColor = Color.FromHex("#80c1c622");
								VED_G_COL_3A.BackgroundColor = Color.FromHex("#80c1c622");
							}
							else if (co2EmissionsFigure >= 166 && co2EmissionsFigure <= 175)
							{
								band = "H";
								VED_H_COL_1.BackgroundColor = Color.FromHex("#80fab01d");
								VED_H_COL_2.BackgroundColor = Color.FromHex("#80fab01d");
								VED_H_COL_3.BackgroundColor = Color.FromHex("#80fab01d");
								VED_H_COL_3A.BackgroundColor = Color.FromHex("#80fab01d");
							}
							else if (co2EmissionsFigure >= 176 && co2EmissionsFigure <= 185)
							{
								band = "I";
								VED_I_COL_1.BackgroundColor = Color.FromHex("#80fab01d");
								VED_I_COL_2.BackgroundColor = Color.FromHex("#80fab01d");
								VED_I_COL_3.BackgroundColor = Color.FromHex("#80fab01d");
								VED_I_COL_3A.BackgroundColor = Color.FromHex("#80fab01d");
							}
							else if (co2EmissionsFigure >= 186 && co2EmissionsFigure <= 200)
							{
								band = "J";
								VED_J_COL_1.BackgroundColor = Color.FromHex("#80f57624");
								VED_J_COL_2.BackgroundColor = Color.FromHex("#80f57624");
								VED_J_COL_3.BackgroundColor = Color.FromHex("#80f57624");
								VED_J_COL_3A.BackgroundColor = Color.FromHex("#80f57624");
							}
							else if (co2EmissionsFigure >= 201 && co2EmissionsFigure <= 225)
							{
								band = "K";
								VED_K_COL_1.BackgroundColor = Color.FromHex("#80f57624");
								VED_K_COL_2.BackgroundColor = Color.FromHex("#80f57624");
								VED_K_COL_3.BackgroundColor = Color.FromHex("#80f57624");
								VED_K_COL_3A.BackgroundColor = Color.FromHex("#80f57624");
							}
							else if (co2EmissionsFigure >= 226 && co2EmissionsFigure <= 255)
							{
								band = "L";
								VED_L_COL_1.BackgroundColor = Color.FromHex("#80e11d24");
								VED_L_COL_2.BackgroundColor = Color.FromHex("#80e11d24");
								VED_L_COL_3.BackgroundColor = Color.FromHex("#80e11d24");
								VED_L_COL_3A.BackgroundColor = Color.FromHex("#80e11d24");
							}
							else if (co2EmissionsFigure > 255)
							{
								band = "M";
								VED_M_COL_1.BackgroundColor = Color.FromHex("#80e11d24");
								VED_M_COL_2.BackgroundColor = Color.FromHex("#80e11d24");
								VED_M_COL_3.BackgroundColor = Color.FromHex("#80e11d24");
								VED_M_COL_3A.BackgroundColor = Color.FromHex("#80e11d24");
							}
						}//co2int
					}//if registered & co2 not n/a
				}
				catch (Exception ex)
				{
					// Any exception, such as one from a null CO2Emissions string, is reported
					// through AnalyticsManager and returns "Error" instead of a band.
					AnalyticsManager.HandleException(Constants.EXCEPTION_SUMMARY_DETERMINING_VED_BAND, this, ex);
					band = "Error";
					DisplayErrorMessage = true;
					return band;
				}//try catch
				return band;
			}//VedBand get
		}//VedBand

	}

}
