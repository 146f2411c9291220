/*
 * Groups three optional spec sections and a flag, each bound to a JSON key by Newtonsoft.Json and
 * stored through the inherited SetField. Assigning Electric also recomputes the flag, though a
 * later direct assignment to the flag can still override it.
 */
namespace GalveTor
{
    public class DetailedVehicleSpec : BaseBindableObject
    {

        private DetailedVehicleSpec_Dvla _Dvla;
        [Newtonsoft.Json.JsonProperty(PropertyName = "Dvla")]
        public DetailedVehicleSpec_Dvla Dvla
        {
            get { return _Dvla; }
            set { SetField(ref _Dvla, value); }
        }

        private DetailedVehicleSpec_Other _Other;
        [Newtonsoft.Json.JsonProperty(PropertyName = "Other")]
        public DetailedVehicleSpec_Other Other
        {
            get { return _Other; }
            set { SetField(ref _Other, value); }
        }

        private Electric _Electric;
        [Newtonsoft.Json.JsonProperty(PropertyName = "Electric")]
        public Electric Electric
        {
            get { return _Electric; }
            set
            {
                SetField(ref _Electric, value);
                // The flag is derived from the assigned value, not the field: null clears it and
                // any section sets it. Its JSON key here is HasElectricData.
                HasDetailedVehicleSpecElectricData = value != null;
            }
        }

        private bool _HasDetailedVehicleSpecElectricData;
        [Newtonsoft.Json.JsonProperty(PropertyName = "HasElectricData")]
        public bool HasDetailedVehicleSpecElectricData
        {
            get { return _HasDetailedVehicleSpecElectricData; }
            set { SetField(ref _HasDetailedVehicleSpecElectricData, value); }
        }

    }
}
