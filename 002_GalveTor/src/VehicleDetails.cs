/*
 * Collects a vehicle's identity, registration, tax, MOT, emissions and status fields in one
 * object, every setter routing through SetField from BaseBindableObject. Only Make, Model and
 * DateOfFirstRegistrationWithDVLA carry explicit Json.NET names; the rest serialize under their
 * own property names. Defaults tell states apart: strings without an initializer start as null,
 * several start as "Not Available" or "-", non-nullable numbers and dates start at 0 and
 * DateTime.MinValue, and nullable types start as null so "unknown" stays separate from false or an
 * actual date.
 */
using Newtonsoft.Json;
using System;

namespace GalveTor
{
    public class VehicleDetails : BaseBindableObject
    {

        /// <summary>
        /// Make starts as null while Model starts as "-"; the JsonProperty names on both equal the
        /// property names, so renaming either property leaves its JSON key unchanged.
        /// </summary>
        private string _Make;
        [JsonProperty("Make")]
        public string Make
        {
            get { return _Make; }
            set { SetField(ref _Make, value); }
        }

        private string _Model = "-";
        [JsonProperty("Model")]
        public string Model
        {
            get { return _Model; }
            set { SetField(ref _Model, value); }
        }

        /// <summary>
        /// Year is a string, not a number or date, so it is stored exactly as supplied and not
        /// checked against DateOfRegistration.
        /// </summary>
        private string _Year;
        public string Year
        {
            get { return _Year; }
            set { SetField(ref _Year, value); }
        }

        private string _Registration;
        public string Registration
        {
            get { return _Registration; }
            set { SetField(ref _Registration, value); }
        }

        /// <summary>
        /// DateOfRegistration is a plain DateTime that reads DateTime.MinValue until set, whereas
        /// the DVLA registration date below is nullable and reads null when absent.
        /// </summary>
        private DateTime _DateOfRegistration;
        public DateTime DateOfRegistration
        {
            get { return _DateOfRegistration; }
            set { SetField(ref _DateOfRegistration, value); }
        }

        /// <summary>
        /// Json.NET reads and writes this property under "DateOfRegistrationDvla", not its C# name,
        /// so changing the attribute string changes which JSON key is matched.
        /// </summary>
        private Nullable<DateTime> _DateOfFirstRegistrationWithDVLA;
        [JsonProperty("DateOfRegistrationDvla")]
        public Nullable<DateTime> DateOfFirstRegistrationWithDVLA
        {
            get { return _DateOfFirstRegistrationWithDVLA; }
            set { SetField(ref _DateOfFirstRegistrationWithDVLA, value); }
        }

        private string _Colour;
        public string Colour
        {
            get { return _Colour; }
            set { SetField(ref _Colour, value); }
        }

        /// <summary>
        /// Fuel, CO2Emissions, VehicleTypeApproval and Wheelplan start as "Not Available" instead
        /// of null, so that text shows until a value is assigned; CO2Emissions is text, not a
        /// number.
        /// </summary>
        private string _Fuel = "Not Available";
        public string Fuel
        {
            get { return _Fuel; }
            set { SetField(ref _Fuel, value); }
        }

        private string _CO2Emissions = "Not Available";
        public string CO2Emissions
        {
            get { return _CO2Emissions; }
            set { SetField(ref _CO2Emissions, value); }
        }

        /// <summary>
        /// Taxed is a plain bool and TaxDueDate is nullable, so "not taxed" and "no due date" are
        /// separate states; NotTaxedForOnRoadUse further down is a third, nullable flag set on its
        /// own.
        /// </summary>
        private bool _Taxed;
        public bool Taxed
        {
            get { return _Taxed; }
            set { SetField(ref _Taxed, value); }
        }

        private Nullable<DateTime> _TaxDueDate;
        public Nullable<DateTime> TaxDueDate
        {
            get { return _TaxDueDate; }
            set { SetField(ref _TaxDueDate, value); }
        }

        /// <summary>
        /// The two no-MOT flags are separate plain bools defaulting to false; each is set
        /// independently, and no property here derives one from another or from Motd.
        /// </summary>
        private bool _NoMotDataHeldByDvla;
        public bool NoMotDataHeldByDvla
        {
            get { return _NoMotDataHeldByDvla; }
            set { SetField(ref _NoMotDataHeldByDvla, value); }
        }

        private bool _NoMotResultsReturnedByDvla;
        public bool NoMotResultsReturnedByDvla
        {
            get { return _NoMotResultsReturnedByDvla; }
            set { SetField(ref _NoMotResultsReturnedByDvla, value); }
        }

        private bool _Motd;
        public bool Motd
        {
            get { return _Motd; }
            set { SetField(ref _Motd, value); }
        }

        /// <summary>
        /// MotExpiryDate and MotExpiryDateDvsa are stored side by side and may differ or be null;
        /// neither is computed from the other.
        /// </summary>
        private Nullable<DateTime> _MotExpiryDate;
        public Nullable<DateTime> MotExpiryDate
        {
            get { return _MotExpiryDate; }
            set { SetField(ref _MotExpiryDate, value); }
        }

        private Nullable<DateTime> _MotExpiryDateDvsa;
        public Nullable<DateTime> MotExpiryDateDvsa
        {
            get { return _MotExpiryDateDvsa; }
            set { SetField(ref _MotExpiryDateDvsa, value); }
        }

        /// <summary>
        /// MotMilesAndKms is stored beside two int counts that are set separately, so the flag is
        /// not derived here; counts of 3 and 2 leave it false unless it is assigned.
        /// </summary>
        private bool _MotMilesAndKms;
        public bool MotMilesAndKms
        {
            get { return _MotMilesAndKms; }
            set { SetField(ref _MotMilesAndKms, value); }
        }

        private int _MotQtyRecordedInMiles;
        public int MotQtyRecordedInMiles
        {
            get { return _MotQtyRecordedInMiles; }
            set { SetField(ref _MotQtyRecordedInMiles, value); }
        }

        private int _MotQtyRecordedInKms;
        public int MotQtyRecordedInKms
        {
            get { return _MotQtyRecordedInKms; }
            set { SetField(ref _MotQtyRecordedInKms, value); }
        }

        /// <summary>
        /// An unset instance reads IsValidInsurance as false, the same as an explicit "not valid".
        /// </summary>
        private bool _IsValidInsurance;
        public bool IsValidInsurance
        {
            get { return _IsValidInsurance; }
            set { SetField(ref _IsValidInsurance, value); }
        }

        /// <summary>
        /// CylinderCapacity and RevenueWeight are ints starting at 0, so 0 can mean either "not
        /// set" or a supplied zero.
        /// </summary>
        private int _CylinderCapacity;
        public int CylinderCapacity
        {
            get { return _CylinderCapacity; }
            set { SetField(ref _CylinderCapacity, value); }
        }

        /// <summary>
        /// ExportMarker, EuroStatus and RealDrivingEmissions have no initializer and start as null,
        /// unlike the "Not Available" strings.
        /// </summary>
        private string _ExportMarker;
        public string ExportMarker
        {
            get { return _ExportMarker; }
            set { SetField(ref _ExportMarker, value); }
        }

        private string _VehicleTypeApproval = "Not Available";
        public string VehicleTypeApproval
        {
            get { return _VehicleTypeApproval; }
            set { SetField(ref _VehicleTypeApproval, value); }
        }

        private string _Wheelplan = "Not Available";
        public string Wheelplan
        {
            get { return _Wheelplan; }
            set { SetField(ref _Wheelplan, value); }
        }

        private string _EuroStatus;
        public string EuroStatus
        {
            get { return _EuroStatus; }
            set { SetField(ref _EuroStatus, value); }
        }

        private string _RealDrivingEmissions;
        public string RealDrivingEmissions
        {
            get { return _RealDrivingEmissions; }
            set { SetField(ref _RealDrivingEmissions, value); }
        }

        private Nullable<DateTime> _LastV5CIssued;
        public Nullable<DateTime> LastV5CIssued
        {
            get { return _LastV5CIssued; }
            set { SetField(ref _LastV5CIssued, value); }
        }

        private Nullable<DateTime> _ArtEndDate;
        public Nullable<DateTime> ArtEndDate
        {
            get { return _ArtEndDate; }
            set { SetField(ref _ArtEndDate, value); }
        }

        private int _RevenueWeight;
        public int RevenueWeight
        {
            get { return _RevenueWeight; }
            set { SetField(ref _RevenueWeight, value); }
        }

        /// <summary>
        /// The nullable bools from here on are three-state, null, true or false, so callers should
        /// test HasValue or compare with true; reading .Value while null throws
        /// InvalidOperationException.
        /// </summary>
        private Nullable<bool> _DvsaResults;
        public Nullable<bool> DvsaResults
        {
            get { return _DvsaResults; }
            set { SetField(ref _DvsaResults, value); }
        }

        private Nullable<bool> _DvlaResults;
        public Nullable<bool> DvlaResults
        {
            get { return _DvlaResults; }
            set { SetField(ref _DvlaResults, value); }
        }

        private Nullable<bool> _IsSorn;
        public Nullable<bool> IsSorn // SORN = vehicle recorded by DVLA as having a SORN
        {
            get { return _IsSorn; }
            set { SetField(ref _IsSorn, value); }
        }

        private Nullable<bool> _DvlaDvsaCompatible;
        public Nullable<bool> DvlaDvsaCompatible // whether vehicles are compatible for DVLA / DVSA queries
        {
            get { return _DvlaDvsaCompatible; }
            set { SetField(ref _DvlaDvsaCompatible, value); }
        }

        /// <summary>
        /// DvsaUnavailable is kept apart from DvsaResults, so one can be set while the other stays
        /// null.
        /// </summary>
        private Nullable<bool> _DvsaUnavailable;
        public Nullable<bool> DvsaUnavailable
        {
            get { return _DvsaUnavailable; }
            set { SetField(ref _DvsaUnavailable, value); }
        }

        private Nullable<bool> _NotTaxedForOnRoadUse;
        public Nullable<bool> NotTaxedForOnRoadUse
        {
            get { return _NotTaxedForOnRoadUse; }
            set { SetField(ref _NotTaxedForOnRoadUse, value); }
        }
    }
}
