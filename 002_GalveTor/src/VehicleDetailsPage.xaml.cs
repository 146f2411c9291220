/*
 * Supplies the values that the vehicle details page binds to. Most properties work their result
 * out from the vehicle data model Vdm on every read: MOT validity and wording, registration dates,
 * engine size, weight, age, emissions band and status colours for each check, using colours from
 * the application resources. Other properties simply store what callers assign through SetField.
 * Because the computed getters dereference Vdm and its VehicleDetails directly, those must be set
 * before any binding reads them. StolenStatusColour is the exception to pure reads: reading it
 * restyles the stolen frame and starts or stops the siren animation, and the
 * HasFreeStolenCheckData setter triggers that read by raising its change.
 */
using System;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using PubSub;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions.Abstractions;

using GalveTor.ViewModels;
using GalveTor.Models;

using System.Runtime.CompilerServices;
using Xamarin.Essentials;
using Rg.Plugins.Popup.Extensions;
using PCLStorage;
using System.Text.RegularExpressions;
using System.Globalization;
using Version = Plugin.Version.Abstractions.VersionInfo;
using VersionInfo = Plugin.Version.VersionImplementation;
using GalveTor.Services;
using static GalveTor.Constants;
using GalveTor.Controls;

namespace GalveTor
{
    public partial class VehicleDetailsPage : BaseContentPage
    {

        public string DetailedVehicleSpecPriceString
        {
            // Plain stored value with no formatting here, so the page shows whatever string is
            // assigned; the two price properties below work the same way.
            get { return _DetailedVehicleSpecPriceString; }
            set
            {
                SetField(ref _DetailedVehicleSpecPriceString, value);
            }
        }

        public string DetailedVehicleSpecDiscountedPriceString
        {
            get { return _DetailedVehicleSpecDiscountedPriceString; }
            set
            {
                SetField(ref _DetailedVehicleSpecDiscountedPriceString, value);
            }
        }
        public string DetailedVehicleSpecFullPriceString
        {
            get { return _DetailedVehicleSpecFullPriceString; }
            set
            {
                SetField(ref _DetailedVehicleSpecFullPriceString, value);
            }
        }
        /// <summary>
        /// The three flags below are computed, and exactly one of them is true at a time. With a
        /// detailed spec source present, only DisplayDetailedVehicleSpec is true. Without one,
        /// DisplayLegacyExtendedData follows Vdm.IsVehicleChecked and DisplayDetailedSpecExample is
        /// its opposite.
        /// </summary>
        public bool DisplayDetailedSpecExample
        {
            get => !DisplayLegacyExtendedData && !DisplayDetailedVehicleSpec;
            // The setter writes a field that this getter never reads, so the displayed value
            // always comes from the expression.
            set
            {
                SetField(ref _DisplayDetailedSpecExample, value);
            }
        }
        public bool DisplayLegacyExtendedData
        {
            get => Vdm.IsVehicleChecked && !DisplayDetailedVehicleSpec;
            set
            {
                SetField(ref _DisplayLegacyExtendedData, value);
            }
        }
        public bool DisplayDetailedVehicleSpec
        {
            // Null-conditional chain: a missing Vdm, spec, Other section or internal source all
            // give false rather than throwing.
            get => Vdm?.DetailedVehicleSpec?.Other?.GalveTorInternalSource != null;
            set
            {
                SetField(ref _DisplayDetailedVehicleSpec, value);
            }
        }
        public bool DisplayFreeStolenCheckPanel
        {
            // Taken from the Constants setting, so the panel's visibility is the same for every
            // vehicle.
            get => Constants.DISPLAY_FREE_POLICE_STOLEN_CHECK;
            set
            {
                SetField(ref _DisplayFreeStolenCheckPanel, value);
            }
        }
        public bool HasFreeStolenCheckData
        {
            // True as soon as any police result object exists, whether or not it reports the
            // vehicle as stolen.
            get => Vdm.Police != null;
            set
            {
                SetField(ref _HasFreeStolenCheckData, value);
                // Raising StolenStatusColour makes bindings re-read that getter, and that read is
                // what restyles the stolen frame and switches the siren animation.
                OnPropertyChanged(nameof(StolenStatusColour));
            }
        }
        public bool HasVIN
        {
            // Needs a non-empty submitted VIN that matches the chassis VIN under string.Equals,
            // which is ordinal and case-sensitive, so the same VIN typed in lower case gives
            // false.
            get => Vdm.SubmittedStolenVIN.Length > 0 && Vdm.SubmittedStolenVIN.Equals(Vdm.PVD.UsefulInfo.ChassisVIN);
            set
            {
                SetField(ref _HasVIN, value);
            }
        }
        /// <summary>
        /// Tax status values are stored as assigned, unlike the MOT values further down, which are
        /// recomputed from Vdm on each read.
        /// </summary>
        public string TaxStatusIcon
        {
            get { return _TaxStatusIcon; }
            set
            {
                SetField(ref _TaxStatusIcon, value);
            }
        }
        public string TaxStatusTitle
        {
            get { return _TaxStatusTitle; }
            set
            {
                SetField(ref _TaxStatusTitle, value);
            }
        }
        public string TaxStatusSubtitle
        {
            get { return _TaxStatusSubtitle; }
            set
            {
                SetField(ref _TaxStatusSubtitle, value);
            }
        }
        /// <summary>
        /// Stored colour for the tax row's caret; nothing here derives it from tax validity.
        /// </summary>
        public Color TaxCaretTextColour
        {
            get { return _TaxCaretTextColour; }
            set
            {
                SetField(ref _TaxCaretTextColour, value);
            }
        }
        public string MotStatusIcon
        {
            get
            {
                // Icon-font glyph codes. The choice follows ValidMot, which recomputes the due
                // date each time this is read.
                if (ValidMot == false)
                {
                    return "\uF057";
                }
                else
                {
                    return "\uF058";
                }
            }
        }
        public string MotStatusTitle
        {
            get
            {
                // Only the validity flag matters here; dates and day counts belong to
                // MotStatusSubtitle.
                if (ValidMot == false)
                {
                    return "No MOT";
                }
                else
                {
                    return "MOT";
                }
            }
            set
            {
                SetField(ref _MotStatusTitle, value);
            }
        }
        /// <summary>
        /// Starts at VehicleCheckTypeEnum.None through the field initialiser until a level is
        /// assigned.
        /// </summary>
        public VehicleCheckTypeEnum DetailedSpecLevel
        {
            get { return _DetailedSpecLevel; }
            set
            {
                SetField(ref _DetailedSpecLevel, value);
            }
        }
        // MOT Status 
        public string MotStatusSubtitle
        {
            get
            {

                // Starts empty, so any branch that assigns nothing shows a blank subtitle. One
                // example is a vehicle with ordinary DVLA data but no computable due date.
                string Subtitle = "";
                // Computed once and shared by all branches. ValidMot calls the same helper on its
                // own, so the icon, title and subtitle agree only while Utility.CalcMotDueDate
                // gives the same answer for the same Vdm.
                DateTime? DueMotDate = Utility.CalcMotDueDate(Vdm);
                // Branches are tried in order: no MOT data held by DVLA, then no MOT results
                // returned, then an ordinary due date. The first two use 'MOT due' wording and the
                // last uses 'Expires' or 'Expired'.
                if (Vdm.VehicleDetails.NoMotDataHeldByDvla)
                {
                    // Shown only when no due date can be computed; any due date replaces it below.
                    Subtitle = NO_DETAILS_HELD_BY_DVLA; //No Details Held By DVLA
                    if (DueMotDate != null)
                    {
                        // A due date equal to today counts as not yet passed, because Compare
                        // returns 0, and it gives a count of ' • 0 days'.
                        if (DateTime.Compare(DueMotDate.Value, DateTime.Today) >= 0)
                        {
                            Subtitle = "MOT due: " + string.Format("{0:dd MMM yyyy}", DueMotDate.Value);
                            // TimeSpan.Days counts whole days from DateTime.Today. A due date 30
                            // days ahead gives 'MOT due: <dd MMM yyyy> • 30 days', with the month
                            // name in the current culture.
                            var daysDifferences = (DueMotDate.Value - DateTime.Today).Days.ToString(); // get days
                            daysDifferences = daysDifferences.Insert(0, " • "); // insert " dot "
                            daysDifferences = daysDifferences.Insert(daysDifferences.Length, " days"); // insert " days"
                            Subtitle += daysDifferences;
                        }
                        else
                        {
                            // A past due date keeps the 'MOT due' wording in this branch but drops
                            // the day count, instead of switching to 'Expired'.
                            Subtitle = "MOT due: " + string.Format("{0:dd MMM yyyy}", DueMotDate.Value); 
                        }
                    }
                }
                else if (Vdm.VehicleDetails.NoMotResultsReturnedByDvla)
                {
                    // If the due date here has already passed, the subtitle stays empty, because
                    // the inner comparison has no else.
                    if (DueMotDate != null)
                    {
                        if (DateTime.Compare(DueMotDate.Value, DateTime.Today) >= 0)
                        {
                            Subtitle = "MOT due: " + string.Format("{0:dd MMM yyyy}", DueMotDate.Value);
                            var daysDifferences = (DueMotDate.Value - DateTime.Today).Days.ToString(); // get days
                            daysDifferences = daysDifferences.Insert(0, " • "); // insert " dot "
                            daysDifferences = daysDifferences.Insert(daysDifferences.Length, " days"); // insert " days"
                            Subtitle += daysDifferences;
                        }
                    }
                    else if (Vdm.VehicleMotData?.Count > 0)
                    {
                        Subtitle = "";
                    }
                    else
                    {
                        Subtitle = NO_RESULTS_RETURNED; //No Results Returned
                    }
                }
                else if (DueMotDate != null)
                {
                    if (DateTime.Compare(DueMotDate.Value, DateTime.Today) >= 0)
                    {
                        // Example: a due date 45 days after today gives 'Expires: <dd MMM yyyy> •
                        // 45 days'.
                        Subtitle = "Expires: " + string.Format("{0:dd MMM yyyy}", DueMotDate.Value);
                        var daysDifferences = (DueMotDate.Value - DateTime.Today).Days.ToString(); // get days
                        daysDifferences = daysDifferences.Insert(0, " • "); // insert " dot "
                        daysDifferences = daysDifferences.Insert(daysDifferences.Length, " days"); // insert " days"
                        Subtitle += daysDifferences;
                    }
                    else
                    {
                        // Past due dates show only the date, with no negative day count.
                        Subtitle = "Expired: " + string.Format("{0:dd MMM yyyy}", DueMotDate.Value);
                    }
                }

                return Subtitle;
            }
            set
            {
                SetField(ref _MotStatusSubtitle, value);
            }
        }
        public string DateOfReg
        {
            get
            {

                // The default is the en-GB year-and-month pattern ('Y'), so the full day appears
                // only when DvsaResults is true.
                string DateOfReg = Vdm.VehicleDetails.DateOfRegistration.Date.ToString("Y", new CultureInfo("en-GB"));
                if (Vdm.VehicleDetails.DvsaResults.HasValue)
                {
                    if (Vdm.VehicleDetails.DvsaResults.Value)
                    {
                        // Year 1 is the value of default(DateTime), and here it stands for no
                        // recorded date. This test runs only in the DvsaResults-true branch.
                        if (Vdm.VehicleDetails.DateOfRegistration.Year == 1) // don't show date of reg if no date in record
                        {
                            DateOfReg = "Not Available";
                        }
                        else
                        {
                            DateOfReg = Vdm.VehicleDetails.DateOfRegistration.Date.ToString("dd MMM yyyy", new CultureInfo("en-GB"));
                        }
                    }
                }

                return DateOfReg;
            }
            set
            {
                SetField(ref _DateOfReg, value);
            }
        }
        public string DateOfRegWithDVLA
        {
            get
            {
                // Format the date of reg with the DVLA
                string DateOfRegWithDVLA = "Not Available";
                // Uses the current culture for the month name, unlike DateOfReg, which fixes
                // en-GB.
                if (Vdm.VehicleDetails.DateOfFirstRegistrationWithDVLA != null)
                {
                    DateOfRegWithDVLA = string.Format("{0:MMM yyyy}", Vdm.VehicleDetails.DateOfFirstRegistrationWithDVLA);
                }

                return DateOfRegWithDVLA;
            }
            set
            {
                SetField(ref _DateOfRegWithDVLA, value);
            }
        }
        public bool DisplayDateOfRegWtihDVLA
        {
            get
            {
                // Uses the same null test as DateOfRegWithDVLA, so the row is hidden exactly when
                // that label would read 'Not Available'.
                bool State = Vdm.VehicleDetails.DateOfFirstRegistrationWithDVLA != null;
                return State;
            }
            set
            {
                SetField(ref _DisplayDateOfRegWtihDVLA, value);
            }
        }
        public string CylinderCapacity
        {
            get
            {
                string Label = "Not Available";
                // Zero or negative capacity counts as unknown. Inserting at the string's end just
                // appends, so 1598 becomes '1598 cc'.
                if (Vdm.VehicleDetails.CylinderCapacity > 0)
                {
                    Label = Vdm.VehicleDetails.CylinderCapacity.ToString().Insert(Vdm.VehicleDetails.CylinderCapacity.ToString().Length, " cc");
                }

                return Label;
            }
            set
            {
                SetField(ref _CylinderCapacity, value);
            }
        }
        public string RevenueWeight
        {
            get
            {
                string Label = "Not Available";
                // Same pattern as CylinderCapacity: 3500 becomes '3500 kg', and 0 or less gives
                // 'Not Available'.
                if (Vdm.VehicleDetails.RevenueWeight > 0)
                {
                    Label = Vdm.VehicleDetails.RevenueWeight.ToString().Insert(Vdm.VehicleDetails.RevenueWeight.ToString().Length, " kg");
                }

                return Label;
            }
            set
            {
                SetField(ref _RevenueWeight, value);
            }
        }
        public string VehicleAge
        {
            get
            {
                string Label = "Not Available";
                // Year is text. Anything that does not parse as a whole number, including null or
                // empty, leaves 'Not Available'.
                if (int.TryParse(Vdm.VehicleDetails.Year, out int vehicleYear))
                {
                    // Calendar-year difference only, ignoring month and day. A Year nine below the
                    // current year reads '9 YRS' for the whole current year.
                    int ageInYears = DateTime.Now.Year - vehicleYear;
                    if (ageInYears > 0)
                    {
                        Label = ageInYears.ToString();
                        Label = Label.Insert(Label.Length, " YRS");
                    }
                    else
                    {
                        // Reached for the current year and for any later year, since both give
                        // zero or less.
                        Label = "UNDER 1 YR";
                    }
                }

                return Label;
            }
            set
            {
                SetField(ref _VehicleAge, value);
            }
        }
        /// <summary>
        /// Despite its Color type, this getter is used for its side effects. It restyles
        /// StolenColourFrame, swaps the siren glyph and starts or stops the siren animation, then
        /// returns Transparent every time. It runs whenever a binding reads it, for example after
        /// HasFreeStolenCheckData raises its change.
        /// </summary>
        public Color StolenStatusColour
        {
            get
            {
                // A missing police result and any IsStolen value other than true both take the
                // non-stolen styling and stop the animation.
                if (Vdm.Police != null && Vdm.Police.IsStolen == true)
                {
                    StolenColourFrame.Background = RedGradientBrush;
                    SirenLabel.Text = "\uE02E";
                    AnimateStolenSiren();
                }
                else
                {
                    StolenColourFrame.Background = StolenGradientBrush;
                    SirenLabel.Text = "\uE02D";
                    DisableAnimateSiren();
                }

                return Color.Transparent;
            }
            set
            {
                SetField(ref _StolenStatusColour, value);
            }
        }
        public bool MotAvailable
        {
            get { return _MotAvailable; }
            set
            {
                SetField(ref _MotAvailable, value);
            }
        }
        public bool HasInsuranceQuote
        {
            get { return _HasInsuranceQuote; }
            set
            {
                SetField(ref _HasInsuranceQuote, value);
            }
        }
        public bool QuotePending
        {
            get { return _QuotePending; }
            set
            {
                SetField(ref _QuotePending, value);
                // Changing the pending state also raises HasInsuranceQuote, so views bound to that
                // property refresh when a quote starts or stops pending.
                OnPropertyChanged(nameof(HasInsuranceQuote));
            }
        }
        public bool NoValidMot
        {
            // Always the inverse of ValidMot; the stored field is never consulted.
            get => !ValidMot;
            set
            {
                SetField(ref _NoValidMot, value);
            }
        }
        public bool LatestMotFail
        {
            get { return _LatestMotFail; }
            set
            {
                SetField(ref _LatestMotFail, value);
            }
        }
        /// <summary>
        /// Uses the same branch order as MotStatusSubtitle. No DVLA data means valid unless a due
        /// date has passed. No DVLA results means valid unless a known due date has passed.
        /// Otherwise the MOT is valid only with a due date of today or later.
        /// </summary>
        public bool ValidMot
        {
            get
            {
                bool check = false;

                DateTime? DueMotDate = Utility.CalcMotDueDate(Vdm);
                if (Vdm.VehicleDetails.NoMotDataHeldByDvla)
                {
                    check = true;
                    if (DueMotDate.HasValue)
                    {
                        if (DateTime.Compare(DueMotDate.Value, DateTime.Today) < 0)
                        {
                            check = false;
                        }
                    }


                }
                else if (Vdm.VehicleDetails.NoMotResultsReturnedByDvla)
                {
                    // A missing due date counts as valid in this branch, whereas in the final
                    // branch it leaves check false.
                    check = !DueMotDate.HasValue || DateTime.Compare(DueMotDate.Value, DateTime.Today) >= 0;
                }
                else if (DueMotDate.HasValue)
                {
                    if (DateTime.Compare(DueMotDate.Value, DateTime.Today) >= 0)
                    {
                        check = true;
                    }
                }

                return check;
            }
            set
            {
                SetField(ref _ValidMot, value);
            }
        }
        public bool NoValidTax
        {
            get { return _NoValidTax; }
            set
            {
                SetField(ref _NoValidTax, value);
            }
        }
        public bool NoValidTaxOrIsSorn
        {
            get { return _NoValidTaxOrIsSorn; }
            set
            {
                SetField(ref _NoValidTaxOrIsSorn, value);
            }
        }
        /// <summary>
        /// Strips every non-digit before parsing, so '139 g/km' gives 139 and '1,050' gives 1050.
        /// Text with no digits leaves an empty string and TryParse returns false. A null
        /// CO2Emissions makes Regex.Replace throw ArgumentNullException.
        /// </summary>
        private bool GetEmissionsFigureFromString(out int emissions)
        {
            return Int32.TryParse(Regex.Replace(Vdm.VehicleDetails.CO2Emissions, "[^0-9]+", string.Empty), out emissions);
        }
        public bool DisplayEmissionsGraph
        {
            get
            {
                bool display = false;

                // No parsable figure means no graph.
                if (GetEmissionsFigureFromString(out int emissions))
                {
                    // A zero figure is accepted only for vehicles that look electric: fuel text
                    // containing 'ELEC' in any case, or no positive engine capacity. A vehicle
                    // reporting 0 with a 1598 cc engine and petrol fuel hides the graph.
                    if (emissions.Equals(0))
                    {

                        if (Vdm.VehicleDetails.Fuel.ToUpper().Contains("ELEC") == false && Vdm.VehicleDetails.CylinderCapacity > 0)
                        {
                            display = false;
                        }
                        else
                        {
                            display = true;
                        }
                    }
                    else
                    {
                        display = true;
                    }
                }

                return display;
            }
            set
            {
                SetField(ref _DisplayEmissionsGraph, value);
            }
        }
        public int EmissionsGraphMarker
        {
            get
            {
                int position = 0;

                // Goes through DisplayEmissionsGraph first, so a hidden graph always reports
                // position 0; it then parses the figure again to pick the band.
                if (DisplayEmissionsGraph && GetEmissionsFigureFromString(out int emissions))
                {

                    // Bands are: up to 100 is 0, 101–120 is 1, 121–140 is 2, 141–165 is 3, 166–185
                    // is 4 and 186–225 is 5. A figure of 139 therefore lands on 2.
                    if (emissions <= 100)
                    {
                        position = 0;
                    }
                    else if (emissions >= 101 && emissions <= 120)
                    {
                        position = 1;
                    }
                    else if (emissions >= 121 && emissions <= 140)
                    {
                        position = 2;
                    }
                    else if (emissions >= 141 && emissions <= 165)
                    {
                        position = 3;
                    }
                    else if (emissions >= 166 && emissions <= 185)
                    {
                        position = 4;
                    }
                    else if (emissions >= 186 && emissions <= 225)
                    {
                        position = 5;
                    }
                    else
                    {
                        // Above 225 the band depends on registration date. Vehicles registered
                        // before the hard-coded cutoff stay at 5 and later ones move to 6, so a
                        // figure of 240 gives 5 or 6 depending on that date.
                        if (DateTime.Compare(Vdm.VehicleDetails.DateOfRegistration, new DateTime(2006, 3, 23)) < 0)
                        {
                            position = 5;
                        }
                        else
                        {
                            position = 6;
                        }
                    }
                }

                return position;
            }
            set
            {
                SetField(ref _EmissionsGraphMarker, value);
            }
        }
        public Color FinanceBgColour
        {
            get
            {
                // White means no status to show: an unchecked vehicle, or an advanced check that
                // does not include the finance section.
                Color enumeratedColour = Color.White;

                if(Vdm.IsVehicleChecked)
                {
                    // Only advanced checks supply finance results here. Any other completed check
                    // gets the fixed hex colour instead of a resource colour.
                    if(Vdm.LatestCheck.IsAdvancedCheck)
                    {
                        // Status colours are looked up by key in the application resources and
                        // cast to Color. A missing key makes the lookup throw, and a non-Color
                        // value makes the cast throw.
                        if (Vdm.LatestCheck.Finance.IsIncluded)
                        {
                            // Outstanding finance outranks warning messages, which outrank a clean
                            // result.
                            if (Vdm.LatestCheck.Finance.IsOutstanding)
                            {
                                //High risk
                                enumeratedColour = (Color)Application.Current.Resources["StatusRed"];
                            }
                            else if (Vdm.LatestCheck.Finance.IsWarningMessages)
                            {
                                //Medium Risk
                                enumeratedColour = (Color)Application.Current.Resources["StatusAmber"];
                            }
                            else
                            {
                                //Low Risk
                                enumeratedColour = (Color)Application.Current.Resources["StatusGreen"];
                            }
                        }
                    }
                    else
                    {
                        // Fallback template for when the check bought cannot be determined.
                        enumeratedColour = Color.FromHex("#FF2E00");
                    }
                }

                return enumeratedColour;
            }
            set
            {
                SetField(ref _FinanceBgColour, value);
            }
        }
        public Color FinanceTextColour
        {
            get
            {
                Color enumeratedColour = Color.Gray;

                // Grey text marks a tile with no relevant check. A basic, advanced or salvage
                // check switches it to white to contrast with the coloured background.
                if (Vdm.IsBasicAdvancedOrSalvageChecked)
                {
                    enumeratedColour = Color.White;
                }

                return enumeratedColour;
            }
            set
            {
                SetField(ref _FinanceTextColour, value);
            }
        }
        public Color CheckTextColour
        {
            get
            {
                Color enumeratedColour = Color.Gray;

                // Only the full vehicle check counts here, unlike the finance and additional text
                // colours, which also accept basic or salvage checks.
                if(Vdm.IsVehicleChecked)
                {
                    enumeratedColour = Color.White;
                }

                return enumeratedColour;
            }
            set
            {
                SetField(ref _CheckTextColour, value);
            }
        }
        public Color StolenBgColour
        {
            get 
            {
                Color enumeratedColour = Color.White;

                // Unchecked vehicles stay white. Once checked, the stolen flag alone decides
                // between red and green.
                if (Vdm.IsVehicleChecked)
                {
                    if (Vdm.LatestCheck.Stolen.IsStolen)
                    {
                        // Vehicle is Dangerous & Needs Urgent Attention
                        enumeratedColour = (Color)Application.Current.Resources["StatusRed"];
                    }
                    else
                    {
                        // Vehicle is OK & meets requirments
                        enumeratedColour = (Color)Application.Current.Resources["StatusGreen"];
                    }
                }

                return enumeratedColour;
            }
            set
            {
                SetField(ref _StolenBgColour, value);
            }
        }
        public Color WrittenOffBgColour
        {
            get
            {
                Color enumeratedColour = Color.White;

                if (Vdm.IsVehicleChecked)
                {
                    if (Vdm.LatestCheck.WrittenOff.IsWrittenOff)
                    {
                        // Red if any written-off record has a category other than 'salvage',
                        // compared in lower case. Details of only 'SALVAGE', or an empty list,
                        // give green. 'Salvage' plus any other category gives red.
                        bool check = false;

                        foreach (VehicleCheckWrittenOffDetail detail in Vdm.LatestCheck.WrittenOff.Details)
                        {
                            if(!detail.WrittenOffCategory.ToLower().Equals("salvage"))
                            {
                                check = true;
                            }
                        }

                        if(check)
                        {
                            // Vehicle is Dangerous & Needs Urgent Attention
                            enumeratedColour = (Color)Application.Current.Resources["StatusRed"];
                        }
                        else
                        {
                            // Vehicle is OK & meets requirments
                            enumeratedColour = (Color)Application.Current.Resources["StatusGreen"];
                        }

                    }
                    else
                    {
                        // Vehicle is OK & meets requirments
                        enumeratedColour = (Color)Application.Current.Resources["StatusGreen"];
                    }
                }

                return enumeratedColour;
            }
            set
            {
                SetField(ref _WrittenOffBgColour, value);
            }
        }
        public Color ScrappedBgColour
        {
            get
            {
                Color enumeratedColour = Color.White;

                if (Vdm.IsVehicleChecked)
                {
                    // Same two-way rule as StolenBgColour, driven by the scrapped flag of the
                    // latest check.
                    if (Vdm.LatestCheck.Scrapped.IsScrapped)
                    {
                        // Vehicle is Dangerous & Needs Urgent Attention
                        enumeratedColour = (Color)Application.Current.Resources["StatusRed"];
                    }
                    else
                    {
                        // Vehicle is OK & meets requirments
                        enumeratedColour = (Color)Application.Current.Resources["StatusGreen"];
                    }
                }

                return enumeratedColour;
            }
            set
            {
                SetField(ref _ScrappedBgColour, value);
            }
        }
        public Color ExportedBgColour
        {
            get
            {
                Color enumeratedColour = Color.White;

                if (Vdm.IsVehicleChecked)
                {
                    // A completed check decides from its export result. Without one, the DVLA
                    // ExportMarker text is used, matched case-insensitively on 'yes', so both
                    // 'Yes' and 'YES' turn the tile amber.
                    if (Vdm.LatestCheck.Exported.IsExported)
                    {
                        // Exported Vehicle, Permanently WOF, Permanently shut down!
                        enumeratedColour = (Color)Application.Current.Resources["StatusAmber"];
                    }
                    else
                    {
                        // Vehicle is OK & meets requirments
                        enumeratedColour = (Color)Application.Current.Resources["StatusGreen"];
                    }
                }
                else if (Vdm.VehicleDetails.ExportMarker != null && Vdm.VehicleDetails.ExportMarker.ToLower().Contains("yes"))
                {
                    // Vehicle is Exported
                    enumeratedColour = (Color)Application.Current.Resources["StatusAmber"];
                }

                return enumeratedColour;
            }
            set
            {
                SetField(ref _ExportedBgColour, value);
            }
        }
        public Color ExportedTextColour
        {
            get
            {
                // Uses the same two conditions as ExportedBgColour, so the text turns white
                // exactly when that background is coloured.
                Color enumeratedColour = Color.Gray;

                // Standard Grey Status
                if (Vdm.IsVehicleChecked || (Vdm.VehicleDetails.ExportMarker != null && Vdm.VehicleDetails.ExportMarker.ToLower().Contains("yes")))
                {
                    // Vehicle has been checked
                    enumeratedColour = Color.White;
                }

                return enumeratedColour;
            }
            set
            {
                SetField(ref _ExportedTextColour, value);
            }
        }
        public Color AdditionalBgColour
        {
            get
            {
                // hasBasicCheck records that salvage data has already made the tile amber, so the
                // final green step of the advanced checks does not overwrite it.
                bool hasBasicCheck = false;
                Color enumeratedColour = Color.White;

                // Salvage Checked
                if (Vdm.IsVehicleSalvageChecked)
                {
                    // Has Vehicle Been Salvage checked?
                    if (Vdm.IsVehicleSalvageChecked)
                    {
                        // Does the Vehicle Have Salvage Data?
                        if (Vdm.VdmSalvageResults?.SalvageResult.Count > 0)
                        {
                            // Reached when at least one salvage result exists. A null
                            // VdmSalvageResults makes the condition false and leads to green.
                            enumeratedColour = (Color)Application.Current.Resources["StatusAmber"];

                            hasBasicCheck = true;
                        }
                        else
                        {
                            // Vehicle is OK & Standard Status green
                            enumeratedColour = (Color)Application.Current.Resources["StatusGreen"];
                        }
                    }
                    else
                    {
                        // Vehicle is OK & Standard Status green
                        enumeratedColour = (Color)Application.Current.Resources["StatusGreen"];
                    }
                }

                // Standard Advanced Checks
                if(Vdm.IsVehicleChecked)
                {
                    // Salvage-category write-offs turn this tile red, while WrittenOffBgColour
                    // leaves them green.
                    bool hasWrittenOff = false;

                    if(Vdm.LatestCheck.WrittenOff.IsWrittenOff)
                    {
                        foreach (VehicleCheckWrittenOffDetail detail in Vdm.LatestCheck.WrittenOff.Details)
                        {
                            if (detail.WrittenOffCategory.ToLower().Equals("salvage"))
                            {
                                hasWrittenOff = true;
                                // Vehicle is Dangerous & Needs Urgent Attention
                                enumeratedColour = (Color)Application.Current.Resources["StatusRed"];
                            }
                        }
                    }

                    // Only without a salvage write-off do the remaining rules apply. They are
                    // ranked red first (unscrapped, or a VIC test result), then amber (imported, Q
                    // plate or a mileage issue), then green.
                    if(!hasWrittenOff)
                    {
                        // Unscrapped Vehicle!
                        if (Vdm.LatestCheck.Unscrapped.IsUnscrapped || Vdm.LatestCheck.VicInspected.HasVicTestResult)
                        {
                            // Vehicle Condition Inspected Report
                            // Scrapped at Some Point
                            // Vehicle is Dangerous & Needs Urgent Attention
                            enumeratedColour = (Color)Application.Current.Resources["StatusRed"];
                        }
                        else
                        {
                            // Imported Vehicle!
                            // Is Q-plated
                            // DetailedInfo.BasicInformation.MileageIssueIdentified
                            if (Vdm.LatestCheck.Imported.IsImported || (Vdm.LatestCheck.QPlate == true) || Vdm.LatestCheck.DetailedInfo.BasicInformation.MileageIssueIdentified == true)
                            {
                                // Imported Vehicle, Requires Some Attention!
                                enumeratedColour = (Color)Application.Current.Resources["StatusAmber"];
                            }
                            else
                            {
                                // Has No BasicCheck?
                                if (hasBasicCheck == false)
                                {
                                    // Vehicle is OK & meets requirments
                                    enumeratedColour = (Color)Application.Current.Resources["StatusGreen"];
                                }
                            }
                        }
                    }
                }

                // Example: salvage results exist and the full check is otherwise clean. The tile
                // stays amber, because green is assigned only while hasBasicCheck is false.
                return enumeratedColour;
            }
            set
            {
                SetField(ref _AdditionalBgColour, value);
            }
        }
        public Color AdditionalTextColour
        {
            get
            {
                Color enumeratedColour = Color.Gray;

                // Same rule as FinanceTextColour: any basic, advanced or salvage check gives white
                // text.
                if (Vdm.IsBasicAdvancedOrSalvageChecked)
                {
                    enumeratedColour = Color.White;
                }

                return enumeratedColour;
            }
            set
            {
                SetField(ref _AdditionalTextColour, value);
            }
        }
        public string TitleIcon
        {
            get { return _TitleIcon; }
            set
            {
                SetField(ref _TitleIcon, value);
            }
        }
        public bool HasPremiumIAP
        {
            get
            {
                return _HasPremiumIAP;
            }
            set
            {
                SetField(ref _HasPremiumIAP, value);
            }
        }
        public bool HasPremiumIAPAndLoggedIn
        {
            get
            {
                return _HasPremiumIAPAndLoggedIn;
            }
            set
            {
                SetField(ref _HasPremiumIAPAndLoggedIn, value);
            }
        }
        /// <summary>
        /// Stored as assigned; nothing here derives the margin from the page or screen size.
        /// </summary>
        public Thickness ScrollViewMarginHeight
        {
            get { return _ScrollViewMarginHeight; }
            set
            {
                SetField(ref _ScrollViewMarginHeight, value);
            }
        }

        private string _DetailedVehicleSpecPriceString;
        private string _DetailedVehicleSpecDiscountedPriceString;
        private string _DetailedVehicleSpecFullPriceString;
        bool _DisplayDetailedSpecExample;
        bool _DisplayLegacyExtendedData;
        bool _DisplayDetailedVehicleSpec;
        bool _DisplayFreeStolenCheckPanel;
        bool _HasFreeStolenCheckData;
        bool _HasVIN;
        string _TaxStatusIcon;
        string _TaxStatusTitle;
        string _TaxStatusSubtitle;
        Color _TaxCaretTextColour;
        string _MotStatusTitle;
        VehicleCheckTypeEnum _DetailedSpecLevel = VehicleCheckTypeEnum.None;
        string _MotStatusSubtitle;
        string _DateOfReg;
        string _DateOfRegWithDVLA;
        bool _DisplayDateOfRegWtihDVLA;
        string _CylinderCapacity;
        string _RevenueWeight;
        string _VehicleAge;
        bool _MotAvailable;
        bool _HasInsuranceQuote;
        bool _QuotePending;
        bool _NoValidMot;
        bool _LatestMotFail;
        bool _ValidMot;
        bool _NoValidTax;
        bool _NoValidTaxOrIsSorn;
        bool _DisplayEmissionsGraph;
        int _EmissionsGraphMarker;
        Color _FinanceBgColour;
        Color _FinanceTextColour;
        Color _CheckTextColour;
        Color _StolenBgColour;
        Color _WrittenOffBgColour;
        Color _ScrappedBgColour;
        Color _ExportedBgColour;
        Color _ExportedTextColour;
        Color _AdditionalBgColour;
        Color _AdditionalTextColour;
        Color _StolenStatusColour;
        string _TitleIcon;
        bool _HasPremiumIAP;
        bool _HasPremiumIAPAndLoggedIn;
        Thickness _ScrollViewMarginHeight;
        bool _DisplayPromoIcon;

        int LastValidMot = 0;
        /// <summary>
        /// A public field rather than a property, so assigning it goes through no SetField call.
        /// </summary>
        public SimpleService simpleService = null;

        /// <summary>
        /// StolenStatusColour assigns RedGradientBrush or StolenGradientBrush to StolenColourFrame.
        /// If the brush is still null at that point, the frame is given a null background.
        /// </summary>
        private LinearGradientBrush GreenGradientBrush;
        private LinearGradientBrush RedGradientBrush;
        private LinearGradientBrush AmberGradientBrush;
        private LinearGradientBrush GreyGradientBrush;
        private LinearGradientBrush StolenGradientBrush;

        private GradientStopCollection StolenBlueGradientStops;
        private GradientStopCollection RedGradientStops;
        private GradientStopCollection AmberGradientStops;
        private GradientStopCollection GreenGradientStops;
        private GradientStopCollection GreyGradientStops;

        /// <summary>
        /// Static, so one flag is shared by every instance of this page and is not reset when a new
        /// page is created.
        /// </summary>
        private static bool isBusyTogglingRegistration = false;

        // Price string identification
        const string DETAILED_SPEC_PRICE_PREFIX = "Detailed Spec";

        Xamarin.Forms.Animation DetailedVehicleSpecButtonAnimation;

        private VehicleCheckPage VehicleCheckPage;

        // Handling Review Prompts!
        ReviewRequestData ReviewRequestData;
        private ILocalStorageService StorageService;
        private Services.AuthService AuthService;
        /// <summary>
        /// Instance field, so each new page starts at false, unlike the static registration flag
        /// above.
        /// </summary>
        bool ReviewRequested = false;
        const string LEAVE_REVIEW = "Yes, no problem";
        const string NOT_AGAIN = "Do not ask me again";

        /// <summary>
        /// Fallback subtitles that MotStatusSubtitle uses when DVLA returns no results or holds no
        /// details.
        /// </summary>
        const string NO_RESULTS_RETURNED = "No results returned";
        const string NO_DETAILS_HELD_BY_DVLA = "No details held by DVLA";
    }
}
