/*
 * Holds one finance agreement record as a set of properties mapped to JSON keys with
 * Newtonsoft.Json. Each property pairs a private backing field with a JsonProperty key equal to
 * its own name. Every setter passes the new value by reference to the inherited SetField instead
 * of assigning the field directly. No property depends on another, so they can be set in any
 * order.
 */
using Newtonsoft.Json;
using System;

namespace GalveTor
{
    public class VehicleCheckFinanceDetail : BaseBindableObject
    {

        #region PropertiesMapping
        private int _AgreementTerm;
        private string _AgreementType;
        /// <summary>
        /// Nullable, so a missing or null date in the JSON stays null instead of becoming
        /// DateTime.MinValue.
        /// </summary>
        private DateTime? _AgreementDate;
        private string _AgreementNumber;
        private string _ContactNumber;
        private DateTime? _DateOfTransaction;
        private string _FinanceCompany;
        private string _VehicleDescription;
        /// <summary>
        /// Because this is a plain int, JSON with no AgreementTerm key leaves 0 here, and that
        /// cannot be told apart from a term that really is 0.
        /// </summary>
        [JsonProperty(PropertyName = "AgreementTerm")]
        public int AgreementTerm { get { return _AgreementTerm; } set { SetField(ref _AgreementTerm, value); } }

        [JsonProperty(PropertyName = "AgreementType")]
        public string AgreementType { get { return _AgreementType; } set { SetField(ref _AgreementType, value); } }

        [JsonProperty(PropertyName = "AgreementDate")]
        public DateTime? AgreementDate { get { return _AgreementDate; } set { SetField(ref _AgreementDate, value); } }

        [JsonProperty(PropertyName = "AgreementNumber")]
        public string AgreementNumber { get { return _AgreementNumber; } set { SetField(ref _AgreementNumber, value); } }

        [JsonProperty(PropertyName = "ContactNumber")]
        public string ContactNumber { get { return _ContactNumber; } set { SetField(ref _ContactNumber, value); } }

        [JsonProperty(PropertyName = "DateOfTransaction")]
        public DateTime? DateOfTransaction { get { return _DateOfTransaction; } set { SetField(ref _DateOfTransaction, value); } }

        [JsonProperty(PropertyName = "FinanceCompany")]
        public string FinanceCompany { get { return _FinanceCompany; } set { SetField(ref _FinanceCompany, value); } }

        [JsonProperty(PropertyName = "VehicleDescription")]
        public string VehicleDescription { get { return _VehicleDescription; } set { SetField(ref _VehicleDescription, value); } }


        #endregion
    }
}
