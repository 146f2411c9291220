/*
 * Holds scrapped status as a flag and an optional date, each JSON-mapped and set through the
 * inherited SetField.
 */
using Newtonsoft.Json;
using System;

namespace GalveTor
{
    public class VehicleCheckScrapped : BaseBindableObject
    {
        #region PropertiesMapping

        private bool _IsScrapped;
        /// <summary>
        /// Null when no date is supplied, regardless of IsScrapped.
        /// </summary>
        private DateTime? _ScrappedDate;
        [JsonProperty(PropertyName = "IsScrapped")]
        public bool IsScrapped { get { return _IsScrapped; } set { SetField(ref _IsScrapped, value); } }

        [JsonProperty(PropertyName = "ScrappedDate")]
        public DateTime? ScrappedDate { get { return _ScrappedDate; } set { SetField(ref _ScrappedDate, value); } }

        #endregion

    }
}
