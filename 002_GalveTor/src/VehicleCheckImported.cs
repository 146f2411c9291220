/*
 * Carries import status for a vehicle as three JSON-mapped properties, each stored in a private
 * field and set through the inherited SetField.
 */
using Newtonsoft.Json;
using System;

namespace GalveTor
{
    public class VehicleCheckImported :BaseBindableObject
    {
        #region PropertiesMapping

        private bool _IsImported;
        /// <summary>
        /// Nothing ties this date to IsImported, so a false flag with a date, or a true flag with
        /// null, can both occur.
        /// </summary>
        private DateTime? _ImportedDate;
        private bool _IsImportedFromNorthernIreland;
        [JsonProperty(PropertyName = "IsImported")]
        public bool IsImported { get { return _IsImported; } set { SetField(ref _IsImported, value); } }

        [JsonProperty(PropertyName = "ImportedDate")]
        public DateTime? ImportedDate { get { return _ImportedDate; } set { SetField(ref _ImportedDate, value); } }

        [JsonProperty(PropertyName = "IsImportedFromNorthernIreland")]
        public bool IsImportedFromNorthernIreland { get { return _IsImportedFromNorthernIreland; } set { SetField(ref _IsImportedFromNorthernIreland, value); } }


        #endregion

    }
}
