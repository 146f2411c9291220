/*
 * Represents one tyre choice for a vehicle: separate front and rear configurations, a rim label, a
 * marking, a note and two flags, each bound to a JSON key by Newtonsoft.Json. Front and Rear start
 * as null, so code reading either axle must allow for null.
 */
using System;

namespace GalveTor
{
    public class DetailedVehicleSpec_TyreOption : BaseBindableObject
    {
        private DetailedVehicleSpec_TyreConfiguration _Front;
        [Newtonsoft.Json.JsonProperty(PropertyName = "Front")]
        public DetailedVehicleSpec_TyreConfiguration Front
        {
            get { return _Front; }
            set { SetField(ref _Front, value); }
        }

        private DetailedVehicleSpec_TyreConfiguration _Rear;
        [Newtonsoft.Json.JsonProperty(PropertyName = "Rear")]
        public DetailedVehicleSpec_TyreConfiguration Rear
        {
            get { return _Rear; }
            set { SetField(ref _Rear, value); }
        }

        private string _Rim = "Not Available";
        [Newtonsoft.Json.JsonProperty(PropertyName = "Rim")]
        public string Rim
        {
            get { return _Rim; }
            set {
                // Appends a double-quote mark unless the value is null, empty or already contains
                // one. For example, 17 is stored as 17 followed by a quote, while an already
                // marked value stays unchanged, so reading Rim and assigning it back never doubles
                // the mark. The initial "Not Available" bypasses this setter and carries no mark.
                string temporaryRim = (value != null && !"".Equals(value) && !value.Contains(@"""")) ? value + @"""" : value;
                SetField(ref _Rim, temporaryRim); 
            }
        }

        private string _SpecificMarking;
        [Newtonsoft.Json.JsonProperty(PropertyName = "SpecificMarking")]
        public string SpecificMarking
        {
            get { return _SpecificMarking; }
            set { SetField(ref _SpecificMarking, value); }
        }

        private bool _RunFlat;
        [Newtonsoft.Json.JsonProperty(PropertyName = "RunFlat")]
        public bool RunFlat
        {
            get { return _RunFlat; }
            set { SetField(ref _RunFlat, value); }
        }

        private string _Note;
        [Newtonsoft.Json.JsonProperty(PropertyName = "Note")]
        public string Note
        {
            get { return _Note; }
            set { SetField(ref _Note, value); }
        }

        private bool _StandardOption;
        [Newtonsoft.Json.JsonProperty(PropertyName = "StandardOption")]
        public bool StandardOption
        {
            get { return _StandardOption; }
            set { SetField(ref _StandardOption, value); }
        }
    }
}
