/*
 * Models a vehicle check response and its parts as JSON-mapped objects. VehicleCheck is the root:
 * it holds vendor metadata, pass, warn and fail flags, a sub-object for each of Stolen,
 * WrittenOff, Exported, Imported, Scrapped, Unscrapped, VicInspected, ColourChange, PlateChange
 * and Finance, and also salvage and detailed spec data. The setters of four check-kind flags
 * recompute the non-serialized VehicleCheckType through GetVehicleCheckTypeFromFlags.
 * VehicleCheckFinance likewise derives IsWarningMessages whenever its WarningMessages collection
 * is replaced. VehicleCheckAvailabilityResult is a separate server response that says whether a
 * check is available, with DvsAvailability detail built from per-field presence entries.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace GalveTor
{
    /// <summary>
    /// Root of one check result. Every property keeps its value in a private field written through
    /// SetField, and its JsonProperty name matches the property name.
    /// </summary>
    public class VehicleCheck : BaseBindableObject
    {
        string _ProviderName;
        [JsonProperty(PropertyName = "ProviderName")]
        public string ProviderName { get { return _ProviderName; } set { SetField<string>(ref _ProviderName, value); } }


        string _VendorId;
        [JsonProperty(PropertyName = "VendorId")]
        public string VendorId { get { return _VendorId; } set { SetField<string>(ref _VendorId, value); } }


        DateTime? _VendorDateOfCheck;
        [JsonProperty(PropertyName = "VendorDateOfCheck")]
        public DateTime? VendorDateOfCheck { get { return _VendorDateOfCheck; } set { SetField<DateTime?>(ref _VendorDateOfCheck, value); } }


        string _VendorReference;
        [JsonProperty(PropertyName = "VendorReference")]
        public string VendorReference { get { return _VendorReference; } set { SetField<string>(ref _VendorReference, value); } }


        string _VendorReferrer;
        [JsonProperty(PropertyName = "VendorReferrer")]
        public string VendorReferrer
        {
            get { return _VendorReferrer; }
            set { SetField<string>(ref _VendorReferrer, value); }
        }


        bool _IsPass;
        [JsonProperty(PropertyName = "IsPass")]
        public bool IsPass { get { return _IsPass; } set { SetField<bool>(ref _IsPass, value); } }


        bool _IsWarn;
        [JsonProperty(PropertyName = "IsWarn")]
        public bool IsWarn { get { return _IsWarn; } set { SetField<bool>(ref _IsWarn, value); } }


        /// <summary>
        /// The three outcome flags are stored separately, and no setter touches the other two. With
        /// IsFail true and the other two false, CheckPassed below returns true. It is recomputed on
        /// each read and, being JsonIgnore, is never written to or read from JSON.
        /// </summary>
        bool _IsFail;
        [JsonProperty(PropertyName = "IsFail")]
        public bool IsFail { get { return _IsFail; } set { SetField<bool>(ref _IsFail, value); } }

        // The check gave a result (pass, warn or fail).
        [JsonIgnore]
        public bool CheckPassed { get { return IsPass || IsWarn || IsFail; } }


        string _Result;
        [JsonProperty(PropertyName = "Result")]
        public string Result { get { return _Result; } set { SetField<string>(ref _Result, value); } }


        /// <summary>
        /// Starts as an empty instance, as do the other nested parts below, except SalvageResults
        /// and DetailedVehicleSpec. A response without a "Stolen" key therefore still leaves a
        /// non-null object, but assigning null through the setter replaces it.
        /// </summary>
        VehicleCheckStolen _Stolen = new VehicleCheckStolen();
        [JsonProperty(PropertyName = "Stolen")]
        public VehicleCheckStolen Stolen { get { return _Stolen; } set { SetField<VehicleCheckStolen>(ref _Stolen, value); } }

        VehicleCheckWrittenOff _WrittenOff = new VehicleCheckWrittenOff();
        [JsonProperty(PropertyName = "WrittenOff")]
        public VehicleCheckWrittenOff WrittenOff { get { return _WrittenOff; } set { SetField<VehicleCheckWrittenOff>(ref _WrittenOff, value); } }

        VehicleCheckExported _Exported = new VehicleCheckExported();
        [JsonProperty(PropertyName = "Exported")]
        public VehicleCheckExported Exported { get { return _Exported; } set { SetField<VehicleCheckExported>(ref _Exported, value); } }

        /// <summary>
        /// A nullable bool, so a missing or null QPlate value reads as null, which is distinct from
        /// false.
        /// </summary>
        bool? _QPlate;
        [JsonProperty(PropertyName = "QPlate")]
        public bool? QPlate { get { return _QPlate; } set { SetField<bool?>(ref _QPlate, value); } }

        VehicleCheckImported _Imported = new VehicleCheckImported();
        [JsonProperty(PropertyName = "Imported")]
        public VehicleCheckImported Imported { get { return _Imported; } set { SetField<VehicleCheckImported>(ref _Imported, value); } }

        VehicleCheckScrapped _Scrapped = new VehicleCheckScrapped();
        [JsonProperty(PropertyName = "Scrapped")]
        public VehicleCheckScrapped Scrapped { get { return _Scrapped; } set { SetField<VehicleCheckScrapped>(ref _Scrapped, value); } }

        VehicleCheckUnscrapped _Unscrapped = new VehicleCheckUnscrapped();
        [JsonProperty(PropertyName = "Unscrapped")]
        public VehicleCheckUnscrapped Unscrapped { get { return _Unscrapped; } set { SetField<VehicleCheckUnscrapped>(ref _Unscrapped, value); } }

        VehicleCheckVicInspected _VicInspected = new VehicleCheckVicInspected();
        [JsonProperty(PropertyName = "VicInspected")]
        public VehicleCheckVicInspected VicInspected { get { return _VicInspected; } set { SetField<VehicleCheckVicInspected>(ref _VicInspected, value); } }

        VehicleCheckColourChange _ColourChange = new VehicleCheckColourChange();
        [JsonProperty(PropertyName = "ColourChange")]
        public VehicleCheckColourChange ColourChange { get { return _ColourChange; } set { SetField<VehicleCheckColourChange>(ref _ColourChange, value); } }

        VehicleCheckPlateChange _PlateChange = new VehicleCheckPlateChange();
        [JsonProperty(PropertyName = "PlateChange")]
        public VehicleCheckPlateChange PlateChange { get { return _PlateChange; } set { SetField<VehicleCheckPlateChange>(ref _PlateChange, value); } }

        VehicleCheckFinance _Finance = new VehicleCheckFinance();
        [JsonProperty(PropertyName = "Finance")]
        public VehicleCheckFinance Finance { get { return _Finance; } set { SetField<VehicleCheckFinance>(ref _Finance, value); } }



        ExtendedVehicleInformation _DetailedInfo = new ExtendedVehicleInformation();
        [JsonProperty(PropertyName = "DetailedInfo")]
        public ExtendedVehicleInformation DetailedInfo { get { return _DetailedInfo; } set { SetField<ExtendedVehicleInformation>(ref _DetailedInfo, value); } }

        bool _VinVerified;
        [JsonProperty(PropertyName = "VinVerified")]
        public bool VinVerified { get { return _VinVerified; } set { SetField<bool>(ref _VinVerified, value); } }



        /// <summary>
        /// No initializer, so this is null until set. Readers must check it before reaching into
        /// SalvageResults.SalvageResult.
        /// </summary>
        SalvageResults _SalvageResults;
        [JsonProperty(PropertyName = "SalvageResults")]
        public SalvageResults SalvageResults { get { return _SalvageResults; } set { SetField<SalvageResults>(ref _SalvageResults, value); } }


        bool _IsBasicCheck;
        /// <summary>
        /// This setter, like the other three check-kind setters, calls GetVehicleCheckTypeFromFlags
        /// after handing the new value to SetField. VehicleCheckType therefore follows the flags on
        /// every assignment, including assignments made while deserializing.
        /// </summary>
        [JsonProperty(PropertyName = "IsBasicCheck")]
        public bool IsBasicCheck { get { return _IsBasicCheck; } set { SetField<bool>(ref _IsBasicCheck, value); VehicleCheckType = GetVehicleCheckTypeFromFlags(); } }

        bool _IsSalvageCheckAvailable;
        [JsonProperty(PropertyName = "IsSalvageCheckAvailable")]
        public bool IsSalvageCheckAvailable { get { return _IsSalvageCheckAvailable; } set { SetField<bool>(ref _IsSalvageCheckAvailable, value); } }

        

        /// <summary>
        /// IsSalvageCheckAvailable and this flag are stored separately, so both being false is a
        /// third state, distinct from either one being true.
        /// </summary>
        bool _IsSalvageCheckExplictlyNotAvailable;
        [JsonProperty(PropertyName = "IsSalvageCheckExplictlyNotAvailable")]
        public bool IsSalvageCheckExplictlyNotAvailable { get { return _IsSalvageCheckExplictlyNotAvailable; } set { SetField<bool>(ref _IsSalvageCheckExplictlyNotAvailable, value); } }

        /// <summary>
        /// Maps the four check-kind flags to a label in a fixed priority: Basic, then Advanced,
        /// then Salvage, then Detailed Vehicle Spec, else "Unknown". For example, IsAdvancedCheck
        /// and IsSalvageCheck both true gives "Advanced", and all four false gives "Unknown". It
        /// reads all four current values each time, so once every flag has been set, the resulting
        /// VehicleCheckType does not depend on the order of assignment.
        /// </summary>
        public string GetVehicleCheckTypeFromFlags()
        {

            if (IsBasicCheck)
            {
                return "Basic";
            }

            if (IsAdvancedCheck)
            {
                return "Advanced";

            }

            if( IsSalvageCheck )
            {
                return "Salvage";
            }

            if (IsDetailedVehicleSpec)
            {
                return "Detailed Vehicle Spec";
            }

            // VehicleCheckType itself stays null rather than "Unknown" if none of the four flag
            // setters ever runs, because its backing field has no initializer and JSON never sets
            // it.
            return "Unknown";
        }


        bool _IsAdvancedCheck;
        [JsonProperty(PropertyName = "IsAdvancedCheck")]
        public bool IsAdvancedCheck { get { return _IsAdvancedCheck; } set { SetField<bool>(ref _IsAdvancedCheck, value); VehicleCheckType = GetVehicleCheckTypeFromFlags(); } }


        bool _IsSalvageCheck;
        [JsonProperty(PropertyName = "IsSalvageCheck")]
        public bool IsSalvageCheck { get { return _IsSalvageCheck; } set { SetField<bool>(ref _IsSalvageCheck, value); VehicleCheckType = GetVehicleCheckTypeFromFlags(); } }

        bool _IsDetailedVehicleSpec;
        [JsonProperty(PropertyName = "IsDetailedVehicleSpec")]
        public bool IsDetailedVehicleSpec { get { return _IsDetailedVehicleSpec; } set { SetField<bool>(ref _IsDetailedVehicleSpec, value); VehicleCheckType = GetVehicleCheckTypeFromFlags(); } }

        /// <summary>
        /// This is not one of the flags read by GetVehicleCheckTypeFromFlags, so setting it leaves
        /// VehicleCheckType unchanged.
        /// </summary>
        bool _ContainsDetailedVehicleSpec;
        [JsonProperty(PropertyName = "ContainsDetailedVehicleSpec")]
        public bool ContainsDetailedVehicleSpec { get { return _ContainsDetailedVehicleSpec; } set { SetField<bool>(ref _ContainsDetailedVehicleSpec, value); } }

        /// <summary>
        /// Not nullable, so a missing ServerDate keeps DateTime.MinValue, while the nullable
        /// VendorDateOfCheck reads null in the same case.
        /// </summary>
        DateTime _ServerDate;
        [JsonProperty(PropertyName = "ServerDate")]
        public DateTime ServerDate { get { return _ServerDate; } set { SetField<DateTime>(ref _ServerDate, value); } }

        long _ProviderLatencyMs;
        [JsonProperty(PropertyName = "ProviderLatencyMs")]
        public long ProviderLatencyMs { get { return _ProviderLatencyMs; } set { SetField<long>(ref _ProviderLatencyMs, value); } }


        /// <summary>
        /// Derived only: JsonIgnore keeps it out of JSON in both directions. A value assigned here
        /// directly lasts only until the next assignment to IsBasicCheck, IsAdvancedCheck,
        /// IsSalvageCheck or IsDetailedVehicleSpec.
        /// </summary>
        string _VehicleCheckType;
        [JsonIgnore]
        public string VehicleCheckType { get { return _VehicleCheckType; } set { SetField<string>(ref _VehicleCheckType, value); } }


        /// <summary>
        /// Starts null, unlike DetailedInfo, which starts as an empty instance.
        /// </summary>
        DetailedVehicleSpec _DetailedVehicleSpec;
        [JsonProperty(PropertyName = "DetailedVehicleSpec")]
        public DetailedVehicleSpec DetailedVehicleSpec { get { return _DetailedVehicleSpec; } set { SetField<DetailedVehicleSpec>(ref _DetailedVehicleSpec, value); } }
    }




    /// <summary>
    /// Availability answer from the server. It derives from Base.BaseServerResponse rather than
    /// BaseBindableObject, yet its properties still write through SetField.
    /// </summary>
    public class VehicleCheckAvailabilityResult : Base.BaseServerResponse
    {

        bool _IsAvailable;
        [JsonProperty(PropertyName = "IsAvailable")]
        public bool IsAvailable { get { return _IsAvailable; } set { SetField<bool>(ref _IsAvailable, value); } }


        /// <summary>
        /// The C# name is lower-case dvsAvailability, while the JSON key is "DvsAvailability". With
        /// no initializer, it is null when the response omits that key.
        /// </summary>
        VehicleCheckDvsAvailability _dvsAvailability;
        [JsonProperty(PropertyName = "DvsAvailability")]
        public VehicleCheckDvsAvailability dvsAvailability { get { return _dvsAvailability; } set { SetField<VehicleCheckDvsAvailability>(ref _dvsAvailability, value); } }
    }


    /// <summary>
    /// Colour history of the vehicle. DateLastChanged is nullable and reads null when absent, and
    /// QtyChanges reads 0 when absent.
    /// </summary>
    public class VehicleCheckColourChange : BaseBindableObject
    {

        bool _IsChanged;
        [JsonProperty(PropertyName = "IsChanged")]
        public bool IsChanged { get { return _IsChanged; } set { SetField<bool>(ref _IsChanged, value); } }


        string _LastColourCode;
        [JsonProperty(PropertyName = "LastColourCode")]
        public string LastColourCode { get { return _LastColourCode; } set { SetField<string>(ref _LastColourCode, value); } }


        string _OriginalColourCode;
        [JsonProperty(PropertyName = "OriginalColourCode")]
        public string OriginalColourCode { get { return _OriginalColourCode; } set { SetField<string>(ref _OriginalColourCode, value); } }


        int _QtyChanges;
        [JsonProperty(PropertyName = "QtyChanges")]
        public int QtyChanges { get { return _QtyChanges; } set { SetField<int>(ref _QtyChanges, value); } }


        DateTime? _DateLastChanged;
        [JsonProperty(PropertyName = "DateLastChanged")]
        public DateTime? DateLastChanged { get { return _DateLastChanged; } set { SetField<DateTime?>(ref _DateLastChanged, value); } }
    }


    /// <summary>
    /// Detail behind the availability answer: several reason flags plus field-presence counts and
    /// percentages. None of these numbers is computed here; each holds what the JSON supplies, or 0
    /// when it is missing. The percentages are ints, so they can only hold whole numbers.
    /// </summary>
    public class VehicleCheckDvsAvailability : BaseBindableObject
    {

        bool _IsAvailable;
        [JsonProperty(PropertyName = "IsAvailable")]
        public bool IsAvailable { get { return _IsAvailable; } set { SetField<bool>(ref _IsAvailable, value); } }


        bool _NoTyreData;
        [JsonProperty(PropertyName = "NoTyreData")]
        public bool NoTyreData { get { return _NoTyreData; } set { SetField<bool>(ref _NoTyreData, value); } }


        bool _UnableToDetermine;
        [JsonProperty(PropertyName = "UnableToDetermine")]
        public bool UnableToDetermine { get { return _UnableToDetermine; } set { SetField<bool>(ref _UnableToDetermine, value); } }


        bool _Motorhome;
        [JsonProperty(PropertyName = "Motorhome")]
        public bool Motorhome { get { return _Motorhome; } set { SetField<bool>(ref _Motorhome, value); } }

        bool _TooOld;
        [JsonProperty(PropertyName = "TooOld")]
        public bool TooOld { get { return _TooOld; } set { SetField<bool>(ref _TooOld, value); } }

        bool _Motorcycle;
        [JsonProperty(PropertyName = "Motorcycle")]
        public bool Motorcycle { get { return _Motorcycle; } set { SetField<bool>(ref _Motorcycle, value); } }

        bool _NotEnoughFields;
        [JsonProperty(PropertyName = "NotEnoughFields")]
        public bool NotEnoughFields { get { return _NotEnoughFields; } set { SetField<bool>(ref _NotEnoughFields, value); } }

        int _QtyFieldsPresent;
        [JsonProperty(PropertyName = "QtyFieldsPresent")]
        public int QtyFieldsPresent { get { return _QtyFieldsPresent; } set { SetField<int>(ref _QtyFieldsPresent, value); } }

        int _QtyFieldsThreshold;
        [JsonProperty(PropertyName = "QtyFieldsThreshold")]
        public int QtyFieldsThreshold { get { return _QtyFieldsThreshold; } set { SetField<int>(ref _QtyFieldsThreshold, value); } }

        int _PercentCoreFieldsPresent;
        [JsonProperty(PropertyName = "PercentCoreFieldsPresent")]
        public int PercentCoreFieldsPresent { get { return _PercentCoreFieldsPresent; } set { SetField<int>(ref _PercentCoreFieldsPresent, value); } }
    

        int _MaxFieldsExpected;
        [JsonProperty(PropertyName = "MaxFieldsExpected")]
        public int MaxFieldsExpected { get { return _MaxFieldsExpected; } set { SetField<int>(ref _MaxFieldsExpected, value); } }


        int _QtyAllFieldsPresent;
        [JsonProperty(PropertyName = "QtyAllFieldsPresent")]
        public int QtyAllFieldsPresent { get { return _QtyAllFieldsPresent; } set { SetField<int>(ref _QtyAllFieldsPresent, value); } }

        int _PercentAllFieldsPresent;
        [JsonProperty(PropertyName = "PercentAllFieldsPresent")]
        public int PercentAllFieldsPresent { get { return _PercentAllFieldsPresent; } set { SetField<int>(ref _PercentAllFieldsPresent, value); } }

        /// <summary>
        /// Starts as an empty list, so it can be iterated without a null check unless null is
        /// assigned.
        /// </summary>
        List<VehicleCheckDvsFieldAvailability> _fields = new List<VehicleCheckDvsFieldAvailability>();
        [JsonProperty(PropertyName = "Fields")]
        public List<VehicleCheckDvsFieldAvailability> Fields { get { return _fields; } set { SetField<List<VehicleCheckDvsFieldAvailability>>(ref _fields, value); } }
    }


    /// <summary>
    /// One entry of Fields: a field name and whether that field is present.
    /// </summary>
    public class VehicleCheckDvsFieldAvailability : BaseBindableObject
    {
        bool _Present;
        [JsonProperty(PropertyName = "Present")]
        public bool Present { get { return _Present; } set { SetField<bool>(ref _Present, value); } }


        string _Field;
        [JsonProperty(PropertyName = "Field")]
        public string Field { get { return _Field; } set { SetField<string>(ref _Field, value); } }
    }


    /// <summary>
    /// ExportedDate is nullable and set independently of IsExported, so a reader cannot infer one
    /// from the other here.
    /// </summary>
    public class VehicleCheckExported : BaseBindableObject
    {

        bool _IsExported;
        [JsonProperty(PropertyName = "IsExported")]
        public bool IsExported { get { return _IsExported; } set { SetField<bool>(ref _IsExported, value); } }


        DateTime? _ExportedDate;
        [JsonProperty(PropertyName = "ExportedDate")]
        public DateTime? ExportedDate { get { return _ExportedDate; } set { SetField<DateTime?>(ref _ExportedDate, value); } }
    }

    public class VehicleCheckFinance : BaseBindableObject
    {

        bool _IsIncluded;
        [JsonProperty(PropertyName = "IsIncluded")]
        public bool IsIncluded { get { return _IsIncluded; } set { SetField<bool>(ref _IsIncluded, value); } }


        bool _IsOutstanding;
        [JsonProperty(PropertyName = "IsOutstanding")]
        public bool IsOutstanding { get { return _IsOutstanding; } set { SetField<bool>(ref _IsOutstanding, value); } }


        /// <summary>
        /// Stored as received, not derived from Details.Count.
        /// </summary>
        int _QtyOutstanding;
        [JsonProperty(PropertyName = "QtyOutstanding")]
        public int QtyOutstanding { get { return _QtyOutstanding; } set { SetField<int>(ref _QtyOutstanding, value); } }


        /// <summary>
        /// Replacing the collection recomputes IsWarningMessages: a non-null collection with Count
        /// above 0 gives true. Assigning a collection of two messages sets it true, and assigning
        /// an empty one or null sets it false. Adding or removing items on the current collection
        /// does not rerun this setter, so the flag does not change then. The initial empty
        /// collection comes from the initializer, so the flag starts false.
        /// </summary>
        RangeObservableCollection<string> _WarningMessages = new RangeObservableCollection<string>();
        [JsonProperty(PropertyName = "WarningMessages")]
        public RangeObservableCollection<string> WarningMessages { get { return _WarningMessages; } set { SetField<RangeObservableCollection<string>>(ref _WarningMessages, value); IsWarningMessages = WarningMessages != null && WarningMessages.Count > 0; } }


        /// <summary>
        /// This flag is also mapped from JSON, so a value read for its key after WarningMessages
        /// overwrites the one derived in that setter.
        /// </summary>
        bool _IsWarningMessages;
        [JsonProperty(PropertyName = "IsWarningMessages")]
        public bool IsWarningMessages { get { return _IsWarningMessages; } set { SetField<bool>(ref _IsWarningMessages, value); } }


        /// <summary>
        /// Starts as an empty collection. Unlike WarningMessages, replacing it updates no other
        /// property.
        /// </summary>
        RangeObservableCollection<VehicleCheckFinanceDetail> _Details = new RangeObservableCollection<VehicleCheckFinanceDetail>();
        [JsonProperty(PropertyName = "Details")]
        public RangeObservableCollection<VehicleCheckFinanceDetail> Details { get { return _Details; } set { SetField<RangeObservableCollection<VehicleCheckFinanceDetail>>(ref _Details, value); } }
    }
}
