/*
 * Models the result of a salvage lookup as JSON-mapped objects. A SalvageResults envelope carries
 * the Vrm and DateOfCheck of the lookup and a list of SalvageResult records, and each record holds
 * one vehicle's details and sale data. Every property keeps its value in a private backing field
 * and writes it through SetField, inherited from BaseBindableObject. Each JsonProperty name
 * matches its property name, except the list, which is read from and written to the "Results" key.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace GalveTor
{
    /// <summary>
    /// One salvage record. Cc and Mileage are kept as strings, so their text is stored as received
    /// and is not parsed or converted here.
    /// </summary>
    public class SalvageResult : BaseBindableObject
    {

        int _Year;
        [JsonProperty(PropertyName = "Year")]
        public int Year { get { return _Year; } set { SetField<int>(ref _Year, value); } }

        string _Vrm;
        [JsonProperty(PropertyName = "Vrm")]
        public string Vrm { get { return _Vrm; } set { SetField<string>(ref _Vrm, value); } }

        string _Make;
        [JsonProperty(PropertyName = "Make")]
        public string Make { get { return _Make; } set { SetField<string>(ref _Make, value); } }

        string _Model;
        [JsonProperty(PropertyName = "Model")]
        public string Model { get { return _Model; } set { SetField<string>(ref _Model, value); } }

        string _Vin;
        [JsonProperty(PropertyName = "Vin")]
        public string Vin { get { return _Vin; } set { SetField<string>(ref _Vin, value); } }

        string _Cc;
        [JsonProperty(PropertyName = "Cc")]
        public string Cc { get { return _Cc; } set { SetField<string>(ref _Cc, value); } }

        string _TransmissionType;
        [JsonProperty(PropertyName = "TransmissionType")]
        public string TransmissionType { get { return _TransmissionType; } set { SetField<string>(ref _TransmissionType, value); } }

        string _DriveType;
        [JsonProperty(PropertyName = "DriveType")]
        public string DriveType { get { return _DriveType; } set { SetField<string>(ref _DriveType, value); } }

        string _Fuel;
        [JsonProperty(PropertyName = "Fuel")]
        public string Fuel { get { return _Fuel; } set { SetField<string>(ref _Fuel, value); } }

        string _Mileage;
        [JsonProperty(PropertyName = "Mileage")]
        public string Mileage { get { return _Mileage; } set { SetField<string>(ref _Mileage, value); } }

        string _Category;
        [JsonProperty(PropertyName = "Category")]
        public string Category { get { return _Category; } set { SetField<string>(ref _Category, value); } }

        string _Description;
        [JsonProperty(PropertyName = "Description")]
        public string Description { get { return _Description; } set { SetField<string>(ref _Description, value); } }

        string _Location;
        [JsonProperty(PropertyName = "Location")]
        public string Location { get { return _Location; } set { SetField<string>(ref _Location, value); } }

        /// <summary>
        /// Not nullable, so a record whose JSON lacks SaleDate keeps default(DateTime), which is
        /// DateTime.MinValue, rather than null.
        /// </summary>
        DateTime _SaleDate;
        [JsonProperty(PropertyName = "SaleDate")]
        public DateTime SaleDate { get { return _SaleDate; } set { SetField<DateTime>(ref _SaleDate, value); } }

        /// <summary>
        /// Reads 0 when the key is missing, since an int field defaults to 0.
        /// </summary>
        int _ImageCount;
        [JsonProperty(PropertyName = "ImageCount")]
        public int ImageCount { get { return _ImageCount; } set { SetField<int>(ref _ImageCount, value); } }

        string _ExternalUrl;
        [JsonProperty(PropertyName = "ExternalUrl")]
        public string ExternalUrl { get { return _ExternalUrl; } set { SetField<string>(ref _ExternalUrl, value); } }

    }


    /// <summary>
    /// Envelope for one lookup: the Vrm and DateOfCheck it belongs to, plus the matching records.
    /// </summary>
    public class SalvageResults : BaseBindableObject
    {

        string _Vrm;
        [JsonProperty(PropertyName = "Vrm")]
        public string Vrm { get { return _Vrm; } set { SetField<string>(ref _Vrm, value); } }

        DateTime _DateOfCheck;
        [JsonProperty(PropertyName = "DateOfCheck")]
        public DateTime DateOfCheck { get { return _DateOfCheck; } set { SetField<DateTime>(ref _DateOfCheck, value); } }

        /// <summary>
        /// This field has no initializer, so the list is null until it is assigned or filled from a
        /// "Results" key. Code that iterates it has to handle null as well as an empty list.
        /// </summary>
        List<SalvageResult> _SalvageResult;
        [JsonProperty(PropertyName = "Results")]
        public List<SalvageResult> SalvageResult { get { return _SalvageResult; } set { SetField<List<SalvageResult>>(ref _SalvageResult, value); } }

    }

}
