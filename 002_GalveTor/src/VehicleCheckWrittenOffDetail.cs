/*
 * Describes one write-off record: the loss date, registration string and category, then a damage
 * block made of a cause string and twelve boolean Indicator flags. Every value lives in a private
 * field behind a property whose JSON key matches the property name, underscores included. Every
 * setter passes the value to the inherited SetField. HasDamageIndicatorInformation is stored
 * beside the indicators, but nothing here sets it from them or sets them from it.
 */
using Newtonsoft.Json;
using System;

namespace GalveTor
{
    public class VehicleCheckWrittenOffDetail : BaseBindableObject
    {
        #region PropertiesMapping

        /// <summary>
        /// Nullable, so a record with no loss date stays null.
        /// </summary>
        private DateTime? _LossDate;
        private string _Vrm;
        private string _WrittenOffCategory;
        /// <summary>
        /// Read this before the Indicator flags. They are plain bools, so a missing indicator key
        /// and an explicit false both leave false, and this flag is where to look for whether
        /// indicator data was supplied at all.
        /// </summary>
        private bool _HasDamageIndicatorInformation;
        /// <summary>
        /// Unlike the other indicators this is a string, so absent data leaves it null rather than
        /// false.
        /// </summary>
        private string _Indicator_CauseOfDamage;
        /// <summary>
        /// Each boolean indicator is independent; several can be true at once, and setting one
        /// never clears another.
        /// </summary>
        private bool _Indicator_Engine;
        private bool _Indicator_Front;
        private bool _Indicator_FrontNearside;
        private bool _Indicator_FrontOffside;
        private bool _Indicator_Interior;
        private bool _Indicator_Nearside;
        private bool _Indicator_Offside;
        private bool _Indicator_Rear;
        private bool _Indicator_RearNearside;
        private bool _Indicator_Roof;
        /// <summary>
        /// Indicator_Total is one more independent flag, not computed from the other eleven, so it
        /// can be true while all the others are false, or the reverse.
        /// </summary>
        private bool _Indicator_Total;
        private bool _Indicator_Underside;
        [JsonProperty(PropertyName = "LossDate")]
        public DateTime? LossDate { get { return _LossDate; } set { SetField(ref _LossDate, value); } }

        [JsonProperty(PropertyName = "Vrm")]
        public string Vrm { get { return _Vrm; } set { SetField(ref _Vrm, value); } }

        [JsonProperty(PropertyName = "WrittenOffCategory")]
        public string WrittenOffCategory { get { return _WrittenOffCategory; } set { SetField(ref _WrittenOffCategory, value); } }

        [JsonProperty(PropertyName = "HasDamageIndicatorInformation")]
        public bool HasDamageIndicatorInformation { get { return _HasDamageIndicatorInformation; } set { SetField(ref _HasDamageIndicatorInformation, value); } }

        [JsonProperty(PropertyName = "Indicator_CauseOfDamage")]
        public string Indicator_CauseOfDamage { get { return _Indicator_CauseOfDamage; } set { SetField(ref _Indicator_CauseOfDamage, value); } }

        [JsonProperty(PropertyName = "Indicator_Engine")]
        public bool Indicator_Engine { get { return _Indicator_Engine; } set { SetField(ref _Indicator_Engine, value); } }

        [JsonProperty(PropertyName = "Indicator_Front")]
        public bool Indicator_Front { get { return _Indicator_Front; } set { SetField(ref _Indicator_Front, value); } }

        [JsonProperty(PropertyName = "Indicator_FrontNearside")]
        public bool Indicator_FrontNearside { get { return _Indicator_FrontNearside; } set { SetField(ref _Indicator_FrontNearside, value); } }

        [JsonProperty(PropertyName = "Indicator_FrontOffside")]
        public bool Indicator_FrontOffside { get { return _Indicator_FrontOffside; } set { SetField(ref _Indicator_FrontOffside, value); } }

        [JsonProperty(PropertyName = "Indicator_Interior")]
        public bool Indicator_Interior { get { return _Indicator_Interior; } set { SetField(ref _Indicator_Interior, value); } }

        [JsonProperty(PropertyName = "Indicator_Nearside")]
        public bool Indicator_Nearside { get { return _Indicator_Nearside; } set { SetField(ref _Indicator_Nearside, value); } }

        [JsonProperty(PropertyName = "Indicator_Offside")]
        public bool Indicator_Offside { get { return _Indicator_Offside; } set { SetField(ref _Indicator_Offside, value); } }

        [JsonProperty(PropertyName = "Indicator_Rear")]
        public bool Indicator_Rear { get { return _Indicator_Rear; } set { SetField(ref _Indicator_Rear, value); } }

        [JsonProperty(PropertyName = "Indicator_RearNearside")]
        public bool Indicator_RearNearside { get { return _Indicator_RearNearside; } set { SetField(ref _Indicator_RearNearside, value); } }

        [JsonProperty(PropertyName = "Indicator_Roof")]
        public bool Indicator_Roof { get { return _Indicator_Roof; } set { SetField(ref _Indicator_Roof, value); } }

        [JsonProperty(PropertyName = "Indicator_Total")]
        public bool Indicator_Total { get { return _Indicator_Total; } set { SetField(ref _Indicator_Total, value); } }

        [JsonProperty(PropertyName = "Indicator_Underside")]
        public bool Indicator_Underside { get { return _Indicator_Underside; } set { SetField(ref _Indicator_Underside, value); } }



        #endregion

    }
}
