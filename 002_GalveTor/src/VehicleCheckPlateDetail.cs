/*
 * Describes one plate transfer with a registration string and five nullable dates: a plain
 * transfer date, an on and off pair, and a matching pair of ForDisplay values. All of them are
 * independent JSON-mapped properties set through the inherited SetField, and none is computed from
 * another here.
 */
using Newtonsoft.Json;
using System;

namespace GalveTor
{
    public class VehicleCheckPlateDetail : BaseBindableObject
    {
        #region PropertiesMapping
        private string _Vrm;
        private DateTime? _DateOfTransfer;
        /// <summary>
        /// The ForDisplay dates are fields of their own; this class does not derive them from
        /// DateOfTransferOff or DateOfTransferOn.
        /// </summary>
        private DateTime? _DateOfTransferOffForDisplay;
        private DateTime? _DateOfTransferOn;
        private DateTime? _DateOfTransferOff;
        private DateTime? _DateOfTransferOnForDisplay;

        /// <summary>
        /// The JSON key is upper-case VRM, unlike the Vrm key used by the other vehicle check
        /// classes, so serialized output writes VRM.
        /// </summary>
        [JsonProperty(PropertyName = "VRM")]
        public string Vrm { get { return _Vrm; } set { SetField(ref _Vrm, value); } }

        [JsonProperty(PropertyName = "DateOfTransfer")]
        public DateTime? DateOfTransfer { get { return _DateOfTransfer; } set { SetField(ref _DateOfTransfer, value); } }

        [JsonProperty(PropertyName = "DateOfTransferOffForDisplay")]
        public DateTime? DateOfTransferOffForDisplay { get { return _DateOfTransferOffForDisplay; } set { SetField(ref _DateOfTransferOffForDisplay, value); } }

        [JsonProperty(PropertyName = "DateOfTransferOn")]
        public DateTime? DateOfTransferOn { get { return _DateOfTransferOn; } set { SetField(ref _DateOfTransferOn, value); } }

        [JsonProperty(PropertyName = "DateOfTransferOff")]
        public DateTime? DateOfTransferOff { get { return _DateOfTransferOff; } set { SetField(ref _DateOfTransferOff, value); } }

        [JsonProperty(PropertyName = "DateOfTransferOnForDisplay")]
        public DateTime? DateOfTransferOnForDisplay { get { return _DateOfTransferOnForDisplay; } set { SetField(ref _DateOfTransferOnForDisplay, value); } }


        #endregion

    }
}
