/*
 * Holds one saved vehicle for the vehicle list, serialised with Newtonsoft JSON: lookup results
 * (stolen check, MOT and tax calculations, MOT history), purchased checks (basic/advanced,
 * salvage, detailed spec) and the owner's personal reminder data in PVD. Every property stores its
 * value through the inherited SetField. The setters of ExtendedVehicleInformation,
 * DetailedVehicleSpec, LatestCheck and VdmSalvageResults also recompute derived flags, so those
 * flags are rebuilt as JSON fills the object. AddVehicleIAPData merges a newly bought check into
 * the model and then calls RefreshVehicleCheckProps. CalculateNextReminderDue reads the PVD dates
 * and writes a next-reminder summary back into PVD.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using GalveTor.Base;
using Xamarin.Forms;

namespace GalveTor {
    /// <summary>
    ///  Manages the VelmeVikModel that is stored in the my vehicles list
    ///  This class may be serialised via NewtonSoft JSON
    /// </summary>
    public class VelmeVikModel : BaseServerResponse {

        #region Data allocation.

        // constant schema def for DB upgrades. if changing the Schema increment this - ensure that out parsing is in dependant and backdward compatable

        private int _SchemaVersion = 10;
        /// <summary>
        /// Created here so Sources is non-null on a fresh model until something assigns over it.
        /// </summary>
        private Sources _Sources = new Sources();
        private VehicleCheckStolenPolice _Police;
        private DateTime? _LastStolenCheckDateTime;
        /// <summary>
        /// Starts as an empty string, so it is not null unless a caller or the JSON sets it to
        /// null.
        /// </summary>
        private string _SubmittedStolenVIN = "";
        private VehicleDetails _VehicleDetails = new VehicleDetails();
        private CalculatedMot _CalculatedMot;
        private CalculatedTax _CalculatedTax;
        /// <summary>
        /// Starts as an empty collection so readers see no MOT records rather than null before data
        /// arrives.
        /// </summary>
        private RangeObservableCollection<MotData> _VehicleMotData = new RangeObservableCollection<MotData>();
        /// <summary>
        /// Created here because CalculateNextReminderDue dereferences PVD and its sub-objects
        /// without a null check.
        /// </summary>
        private PersonalVelmeVikModel _PVD = new PersonalVelmeVikModel();
        private DateTime? _LastUpdated;

        /// <summary>
        ///  Class used to track editing in Vehicle List.
        /// </summary>
        private bool _IsSelected;

        /// <summary>
        /// Get properties for basic/advanced and salvage checks
        /// </summary>
        private bool _IsVehicleChecked;
        private bool _IsVehicleSalvageChecked;
        private bool _IsBasicAdvancedOrSalvageChecked;

        /// <summary>
        /// Set only by RefreshVehicleCheckProps: a one-character string when any purchase exists,
        /// otherwise empty.
        /// </summary>
        private string _VehicleCheckLegend;



        /// <summary>
        /// Recomputed by the ExtendedVehicleInformation setter but also serialised, so the stored
        /// value and the derived value can both be written during a load.
        /// </summary>
        private bool _IsExtendedAvailable;
        private bool _IsDetailedVehicleSpecAvailable;
        private DetailedVehicleSpec _DetailedVehicleSpec;
        private VehicleCheck _LatestCheck;
        private ExtendedVehicleInformation _ExtendedVehicleInformation = new ExtendedVehicleInformation();
        private SalvageResults _VdmSalvageResults;

        #endregion Data allocation.

        /// <summary>
        /// Parameterless constructor; all defaults come from the field initialisers above, and
        /// Newtonsoft can use it to build the object before setting properties.
        /// </summary>
        public VelmeVikModel() {
        }

        /// <summary>
        /// Serialised, so loading stored JSON replaces the default of 10 with the version that was
        /// saved.
        /// </summary>
        public int SchemaVersion {
            get => _SchemaVersion;
            set => SetField(ref _SchemaVersion, value);
        }

        public Sources Sources {
            get => _Sources;
            set => SetField(ref _Sources, value);
        }

        /// <summary>
        /// Check stolen results.
        /// </summary>
        [JsonProperty(PropertyName = "Police")]
        public VehicleCheckStolenPolice Police {
            get => _Police;
            set => SetField(ref _Police, value);
        }

        [JsonProperty(PropertyName = "LastStolenCheckDateTime")]
        public DateTime? LastStolenCheckDateTime {
            get => _LastStolenCheckDateTime;
            set => SetField(ref _LastStolenCheckDateTime, value);
        }

        /// <summary>
        /// This is a work around for when you put in a VIN vs a VRM and get a vehicle back
        /// the dataModel.VehicleDetails.Registration = VRM (as it says) so we add this to confirm it was a stolen vin check
        /// </summary>
        public string SubmittedStolenVIN {
            get => _SubmittedStolenVIN;
            set => SetField(ref _SubmittedStolenVIN, value);
        }

        [JsonProperty("VehicleDetails")]
        public VehicleDetails VehicleDetails {
            get => _VehicleDetails;
            set => SetField(ref _VehicleDetails, value);
        }

        /// <summary>
        /// Calculation result for MOT
        /// </summary>
        [JsonProperty(PropertyName = "CalculatedMot")]
        public CalculatedMot CalculatedMot {
            get => _CalculatedMot;
            set => SetField(ref _CalculatedMot, value);
        }

        /// <summary>
        /// Calculation result for Tax
        /// </summary>
        [JsonProperty(PropertyName = "CalculatedTax")]
        public CalculatedTax CalculatedTax {
            get => _CalculatedTax;
            set => SetField(ref _CalculatedTax, value);
        }

        /// <summary>
        /// List of mot records for this VRM from DVLA
        /// </summary>
        public RangeObservableCollection<MotData> VehicleMotData {
            get => _VehicleMotData;
            set => SetField(ref _VehicleMotData, value);
        }

        [JsonProperty(PropertyName = "PVD")]
        public PersonalVelmeVikModel PVD {
            get => _PVD;
            set => SetField(ref _PVD, value);
        }

        [JsonProperty(PropertyName = "LastUpdated")]
        public DateTime? LastUpdated {
            get => _LastUpdated;
            set => SetField(ref _LastUpdated, value);
        }

        /// <summary>
        /// Not persisted: selection state is UI-only and is false after every load.
        /// </summary>
        [JsonIgnore]
        public bool IsSelected {
            get => _IsSelected;
            set => SetField(ref _IsSelected, value);
        }

        /// <summary>
        /// Not persisted; rebuilt by RefreshVehicleCheckProps whenever LatestCheck,
        /// DetailedVehicleSpec or VdmSalvageResults is set, including during deserialisation.
        /// </summary>
        [JsonIgnore]
        public bool IsVehicleChecked {
            get => _IsVehicleChecked;
            set => SetField(ref _IsVehicleChecked, value);
        }

        [JsonIgnore]
        public bool IsVehicleSalvageChecked {
            get => _IsVehicleSalvageChecked;
            set => SetField(ref _IsVehicleSalvageChecked, value);
        }

        /// <summary>
        /// active = basic || advanced || salvage
        /// </summary>
        [JsonIgnore]
        public bool IsBasicAdvancedOrSalvageChecked {
            get => _IsBasicAdvancedOrSalvageChecked;
            set => SetField(ref _IsBasicAdvancedOrSalvageChecked, value);
        }

        /// <summary>
        /// Computed on every read and has no setter, so nothing is stored for it.
        /// </summary>
        [JsonIgnore]
        public bool HasPurchase => IsBasicAdvancedOrSalvageChecked || IsDetailedVehicleSpecAvailable;

        [JsonIgnore]
        public string VehicleCheckLegend {
            get => _VehicleCheckLegend;
            set => SetField(ref _VehicleCheckLegend, value);
        }

        [JsonProperty(PropertyName = "ExtendedVehicleInformation")]
        public ExtendedVehicleInformation ExtendedVehicleInformation {
            get => _ExtendedVehicleInformation;
            set {
                SetField(ref _ExtendedVehicleInformation, value);
                // Available only when the VRM is a non-empty string; a null value, null
                // BasicInformation, null Vrm or "" all give false.
                IsExtendedAvailable = value != null && value.BasicInformation != null && value.BasicInformation.Vrm != null && value.BasicInformation.Vrm.Length > 0;
            }
        }

        [JsonProperty(PropertyName = "IsExtendedAvailable")]
        public bool IsExtendedAvailable {
            get => _IsExtendedAvailable;
            set => SetField(ref _IsExtendedAvailable, value);
        }

        [JsonProperty(PropertyName = "IsDetailedVehicleSpecAvailable")]
        public bool IsDetailedVehicleSpecAvailable {
            get => _IsDetailedVehicleSpecAvailable;
            set => SetField(ref _IsDetailedVehicleSpecAvailable, value);
        }

        [JsonProperty(PropertyName = "DetailedVehicleSpec")]
        public DetailedVehicleSpec DetailedVehicleSpec {
            get => _DetailedVehicleSpec;
            set {
                SetField(ref _DetailedVehicleSpec, value);
                // Any non-null GalveTorInternalSource counts as available, whatever its value,
                // including "T".
                IsDetailedVehicleSpecAvailable = value?.Other?.GalveTorInternalSource != null;
                RefreshVehicleCheckProps();
            }
        }

        [JsonProperty(PropertyName = "LatestCheck")]
        public VehicleCheck LatestCheck {
            get => _LatestCheck;
            set {
                // A null assignment is replaced with an empty VehicleCheck, so LatestCheck is
                // non-null once it has been set; before that the field is still null.
                SetField(ref _LatestCheck, value == null ? new VehicleCheck() : value);
                RefreshVehicleCheckProps();
            }
        }

        [JsonProperty(PropertyName = "VdmSalvageResults")]
        public SalvageResults VdmSalvageResults {
            get => _VdmSalvageResults;
            set {
                SetField(ref _VdmSalvageResults, value);
                RefreshVehicleCheckProps();
            }
        }

        /// <summary>
        /// Merges one purchased check. Checks that are not a detailed spec go either to the salvage
        /// results or to LatestCheck; the detailed-spec part is then considered separately, and the
        /// flags are refreshed at the end.
        /// </summary>
        public void AddVehicleIAPData(VehicleCheck newVehicleIAPData) {

            if (!newVehicleIAPData.IsDetailedVehicleSpec) {
                if (newVehicleIAPData.IsSalvageCheck) {
                    // Each assignment to VdmSalvageResults runs RefreshVehicleCheckProps through
                    // the setter.
                    VdmSalvageResults = newVehicleIAPData.SalvageResults;
                    // A missing salvage result is replaced with an empty one so the VRM and check
                    // date can still be stamped on it.
                    if (VdmSalvageResults == null) {
                        VdmSalvageResults = new SalvageResults();
                    }
                    // Expects DetailedInfo and its BasicInformation to be non-null for salvage
                    // checks.
                    VdmSalvageResults.Vrm = newVehicleIAPData.DetailedInfo.BasicInformation.Vrm;
                    VdmSalvageResults.DateOfCheck = newVehicleIAPData.ServerDate;
                } else {
                    LatestCheck = newVehicleIAPData;

                    // Extended information is replaced only when the incoming VRM is non-empty;
                    // otherwise the existing ExtendedVehicleInformation is kept.
                    if (newVehicleIAPData.DetailedInfo != null && newVehicleIAPData.DetailedInfo.BasicInformation.Vrm != null && newVehicleIAPData.DetailedInfo.BasicInformation.Vrm.Length > 0) {
                        ExtendedVehicleInformation = newVehicleIAPData.DetailedInfo;
                    }
                }
            }

            //update the IAP check - but only when it has been updated (to stop the value being overwritten by an empty vehicle check)
            //AND only when the existing check says its NOT got one (i.e, the purchase wasn't successful)
            // OR the replacement check has one (i.e. it was totally new)

            if (newVehicleIAPData != null) {
                // Only an incoming spec with a non-null source can replace the current one;
                // otherwise the current spec is kept.
                if (newVehicleIAPData.DetailedVehicleSpec?.Other?.GalveTorInternalSource != null) {
                    // Current source missing or "T": the incoming spec is taken. Current source
                    // other than "T": it is replaced only when the incoming source is also not
                    // "T". For example, current "X" and incoming "T" keeps "X".
                    if (DetailedVehicleSpec?.Other?.GalveTorInternalSource != null && !"T".Equals(DetailedVehicleSpec.Other.GalveTorInternalSource)) {
                        if (!"T".Equals(newVehicleIAPData.DetailedVehicleSpec.Other.GalveTorInternalSource)) {
                            DetailedVehicleSpec = newVehicleIAPData.DetailedVehicleSpec;
                        }
                    } else {
                        DetailedVehicleSpec = newVehicleIAPData.DetailedVehicleSpec;
                    }
                }
            }

            // Runs even when no setter above fired, so the flags always match the data on exit.
            RefreshVehicleCheckProps();
        }

        /// <summary>
        /// Updates the 3 vehicle check properties based on which data curently exists in the model
        /// </summary>
        public void RefreshVehicleCheckProps() {
            IsVehicleSalvageChecked = VdmSalvageResults != null;
            // Example: a LatestCheck that is neither basic nor advanced, such as the empty one
            // made by the setter, gives false here.
            IsVehicleChecked = LatestCheck != null && (LatestCheck.IsBasicCheck || LatestCheck.IsAdvancedCheck);
            IsBasicAdvancedOrSalvageChecked = IsVehicleSalvageChecked || IsVehicleChecked;
            // The legend shows whenever a detailed spec or any basic, advanced or salvage check
            // exists, and is empty otherwise.
            VehicleCheckLegend = IsDetailedVehicleSpecAvailable || IsBasicAdvancedOrSalvageChecked ? "\uF154" : "";
        }

        #region field-wise comparison

        /// <summary>
        /// Two models are equal when their registrations match and their makes are both null or
        /// equal. String.Equals here is ordinal and case-sensitive. Expects this model's
        /// VehicleDetails and Registration to be non-null.
        /// </summary>
        public override bool Equals(object obj) {
            var vdm = obj as VelmeVikModel;



            if (vdm == null)
                return false;

            if (VehicleDetails.Registration.Equals(vdm.VehicleDetails.Registration)) {

                if (VehicleDetails.Make == null && vdm.VehicleDetails.Make == null) {
                    return true;
                }
                // Exactly one Make null means not equal.
                if (VehicleDetails.Make == null && vdm.VehicleDetails.Make != null || VehicleDetails.Make != null && vdm.VehicleDetails.Make == null) {
                    return false;
                }
                return VehicleDetails.Registration.Equals(vdm.VehicleDetails.Registration) && VehicleDetails.Make.Equals(vdm.VehicleDetails.Make);
            }
            return false;
        }

        /// <summary>
        /// Uses the same two fields as Equals, so equal models give equal hashes. A null Make adds
        /// 0, and the multiplication wraps in the default unchecked context.
        /// </summary>
        public override int GetHashCode() {
            var hashCode = VehicleDetails.Registration.GetHashCode() * 17 + (VehicleDetails.Make?.GetHashCode() ?? 0);

            return hashCode;
        }

        #endregion field-wise comparison

        /// <summary>
        /// Builds label and date pairs for every reminder type. A custom reminder's label is its
        /// text cut to four characters and uppercased, for example "Oil change" gives "OIL ", while
        /// empty text gives "CUST". Expects PVD's sub-objects and all custom reminder texts to be
        /// non-null.
        /// </summary>
        public void CalculateNextReminderDue() {
            var reminders = new List<(DateTime?, string)>{
                            (PVD.MotDueDate, "MOT"),
                            (PVD.TaxDueDate, "TAX"),
                            (PVD.InsuranceData.RenewalDate, "INS"),
                            (PVD.BreakdownData.RenewalDate, "BRK"),
                            (PVD.ServiceData.ServiceDueDate, "SERV"),
                            (PVD.WarrantyData.RenewalDate, "WARR"),
                            (PVD.ServiceData.CambeltDueDate, "CAM"),
                            (PVD.CustomReminderDueDate, PVD.CustomReminderText.Length > 0? PVD.CustomReminderText.Substring(0,Math.Min(4, PVD.CustomReminderText.Length)).ToUpper(): "CUST"),
                            (PVD.CustomReminderData.CustomReminderDueDate1, PVD.CustomReminderData.CustomReminderText1.Length > 0? PVD.CustomReminderData.CustomReminderText1.Substring(0,Math.Min(4, PVD.CustomReminderData.CustomReminderText1.Length)).ToUpper(): "CUST"),
                            (PVD.CustomReminderData.CustomReminderDueDate2, PVD.CustomReminderData.CustomReminderText2.Length > 0? PVD.CustomReminderData.CustomReminderText2.Substring(0,Math.Min(4, PVD.CustomReminderData.CustomReminderText2.Length)).ToUpper(): "CUST"),
                            (PVD.CustomReminderData.CustomReminderDueDate3, PVD.CustomReminderData.CustomReminderText3.Length > 0? PVD.CustomReminderData.CustomReminderText3.Substring(0,Math.Min(4, PVD.CustomReminderData.CustomReminderText3.Length)).ToUpper(): "CUST"),
                            (PVD.CustomReminderData.CustomReminderDueDate4, PVD.CustomReminderData.CustomReminderText4.Length > 0? PVD.CustomReminderData.CustomReminderText4.Substring(0,Math.Min(4, PVD.CustomReminderData.CustomReminderText4.Length)).ToUpper(): "CUST"),
                            (PVD.CustomReminderData.CustomReminderDueDate5, PVD.CustomReminderData.CustomReminderText5.Length > 0? PVD.CustomReminderData.CustomReminderText5.Substring(0,Math.Min(4, PVD.CustomReminderData.CustomReminderText5.Length)).ToUpper(): "CUST"),
                            (PVD.CustomReminderData.CustomReminderDueDate6, PVD.CustomReminderData.CustomReminderText6.Length > 0? PVD.CustomReminderData.CustomReminderText6.Substring(0,Math.Min(4, PVD.CustomReminderData.CustomReminderText6.Length)).ToUpper(): "CUST"),
                            (PVD.CustomReminderData.CustomReminderDueDate7, PVD.CustomReminderData.CustomReminderText7.Length > 0? PVD.CustomReminderData.CustomReminderText7.Substring(0,Math.Min(4, PVD.CustomReminderData.CustomReminderText7.Length)).ToUpper(): "CUST"),
                            (PVD.CustomReminderData.CustomReminderDueDate8, PVD.CustomReminderData.CustomReminderText8.Length > 0? PVD.CustomReminderData.CustomReminderText8.Substring(0,Math.Min(4, PVD.CustomReminderData.CustomReminderText8.Length)).ToUpper(): "CUST")
                                                        };
            // Keeps only dates strictly after today, so a reminder due today or earlier is
            // ignored.
            var futReminders = reminders.Where(evt => evt.Item1.HasValue && evt.Item1.Value.Date > DateTime.Now.Date);

            // OrderBy is stable, so on equal dates the earlier list entry wins, for example MOT
            // before TAX. An empty list gives a default tuple with a null date, which goes to the
            // else branch.
            var nextReminder = futReminders.OrderBy(evt => evt.Item1).FirstOrDefault();
            if (nextReminder.Item1.HasValue && nextReminder.Item1 >= DateTime.Now.Date) {
                PVD.HasNextReminderDue = true;
                // Due within 30 days, inclusive, is amber: today plus 30 is amber and today plus
                // 31 is green. Colours come from application resources, so Application.Current
                // must hold both keys, and they are stored as hex strings.
                if (nextReminder.Item1 <= DateTime.Now.Date.AddDays(30.0)) {
                    PVD.NextReminderDueColour = ((Color)Application.Current.Resources["StatusAmber"]).ToHex();
                } else {
                    PVD.NextReminderDueColour = ((Color)Application.Current.Resources["StatusGreen"]).ToHex();
                }
                // Counts whole calendar days between dates; a reminder due in 3 days gives
                // "3-days".
                var daysleft = nextReminder.Item1.Value.Date - DateTime.Now.Date;
                var days = daysleft.Days;
                if (days >= 0) {
                    PVD.NextReminderDueDaysLeft = days + "-days";
                }
                PVD.NextReminderDueText = nextReminder.Item2;
            } else {
                // Only the flag is cleared; the previous text, colour and day count stay in PVD.
                PVD.HasNextReminderDue = false;
            }
        }
    }

}
