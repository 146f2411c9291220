/*
 * Stores a vehicle's bulb and wiper fitments, codes, fluid specifications, tyre, identity-number
 * and battery details and free-text notes, all as strings. Each property has a backing field
 * initialised to an empty string and a setter that routes through SetField from
 * BaseBindableObject. Because everything is text, no numeric, unit or format rule is applied here;
 * capacities, pressures and odometer readings are kept exactly as entered, and any parsing falls
 * to the code that reads them.
 */
namespace GalveTor
{
    public class UsefulInfo : BaseBindableObject
    {
        /// <summary>
        /// The bulb properties, from BulbLowBeam through BulbDRL, are independent strings with no
        /// shared list, so a new bulb position needs another field and property pair in this same
        /// pattern.
        /// </summary>
        private string _BulbLowBeam = "";
        public string BulbLowBeam
        {
            get { return _BulbLowBeam; }
            set { SetField(ref _BulbLowBeam, value); }
        }

        private string _BulbHighBeam = "";
        public string BulbHighBeam
        {
            get { return _BulbHighBeam; }
            set { SetField(ref _BulbHighBeam, value); }
        }

        private string _BulbSideLight = "";
        public string BulbSideLight
        {
            get { return _BulbSideLight; }
            set { SetField(ref _BulbSideLight, value); }
        }

        private string _BulbBrakeLight = "";
        public string BulbBrakeLight
        {
            get { return _BulbBrakeLight; }
            set { SetField(ref _BulbBrakeLight, value); }
        }

        private string _BulbTailLight = "";
        public string BulbTailLight
        {
            get { return _BulbTailLight; }
            set { SetField(ref _BulbTailLight, value); }
        }

        private string _BulbRearIndicator = "";
        public string BulbRearIndicator
        {
            get { return _BulbRearIndicator; }
            set { SetField(ref _BulbRearIndicator, value); }
        }

        /// <summary>
        /// Front, rear and side indicators are three separate fields rather than one value, so each
        /// can hold a different entry.
        /// </summary>
        private string _BulbFrontIndicator = "";
        public string BulbFrontIndicator
        {
            get { return _BulbFrontIndicator; }
            set { SetField(ref _BulbFrontIndicator, value); }
        }

        private string _BulbSideIndicator = "";
        public string BulbSideIndicator
        {
            get { return _BulbSideIndicator; }
            set { SetField(ref _BulbSideIndicator, value); }
        }

        /// <summary>
        /// Fog lamps are split front and rear in the same way; either may stay "" while nothing has
        /// been recorded for it.
        /// </summary>
        private string _BulbFrontFog = "";
        public string BulbFrontFog
        {
            get { return _BulbFrontFog; }
            set { SetField(ref _BulbFrontFog, value); }
        }

        private string _BulbRearFog = "";
        public string BulbRearFog
        {
            get { return _BulbRearFog; }
            set { SetField(ref _BulbRearFog, value); }
        }

        private string _BulbReverse = "";
        public string BulbReverse
        {
            get { return _BulbReverse; }
            set { SetField(ref _BulbReverse, value); }
        }

        private string _BulbNumberPlate = "";
        public string BulbNumberPlate
        {
            get { return _BulbNumberPlate; }
            set { SetField(ref _BulbNumberPlate, value); }
        }

        /// <summary>
        /// BulbDRL keeps its name as written; like the other bulb fields it starts as "" and
        /// accepts any text.
        /// </summary>
        private string _BulbDRL = "";
        public string BulbDRL
        {
            get { return _BulbDRL; }
            set { SetField(ref _BulbDRL, value); }
        }

        /// <summary>
        /// Wiper entries follow the same string pattern, with WiperOS and WiperNS held separately
        /// beside WiperRear; no code here pairs or compares them.
        /// </summary>
        private string _WiperRear = "";
        public string WiperRear
        {
            get { return _WiperRear; }
            set { SetField(ref _WiperRear, value); }
        }

        private string _WiperOS = "";
        public string WiperOS
        {
            get { return _WiperOS; }
            set { SetField(ref _WiperOS, value); }
        }

        private string _WiperNS = "";
        public string WiperNS
        {
            get { return _WiperNS; }
            set { SetField(ref _WiperNS, value); }
        }

        /// <summary>
        /// PaintCode, RadioCode, ImmobiliserCode and TrimCode are strings, so a code such as "0123"
        /// keeps its leading zero, which a numeric type would drop.
        /// </summary>
        private string _PaintCode = "";
        public string PaintCode
        {
            get { return _PaintCode; }
            set { SetField(ref _PaintCode, value); }
        }

        private string _RadioCode = "";
        public string RadioCode
        {
            get { return _RadioCode; }
            set { SetField(ref _RadioCode, value); }
        }

        private string _ImmobiliserCode = "";
        public string ImmobiliserCode
        {
            get { return _ImmobiliserCode; }
            set { SetField(ref _ImmobiliserCode, value); }
        }

        private string _TrimCode = "";
        public string TrimCode
        {
            get { return _TrimCode; }
            set { SetField(ref _TrimCode, value); }
        }

        /// <summary>
        /// Each fluid is a Type, Brand and Capacity triple of strings; the pattern repeats for Oil,
        /// GearboxOil, DifferentialOil, Coolant, BrakeFluid and PowerSteeringFluid, each with its
        /// own backing fields.
        /// </summary>
        private string _OilType = "";
        public string OilType
        {
            get { return _OilType; }
            set { SetField(ref _OilType, value); }
        }

        private string _OilBrand = "";
        public string OilBrand
        {
            get { return _OilBrand; }
            set { SetField(ref _OilBrand, value); }
        }

        /// <summary>
        /// OilCapacity is text, so "4.5" and "4.5 litres" are both stored as given; summing or
        /// comparing capacities needs parsing first.
        /// </summary>
        private string _OilCapacity = "";
        public string OilCapacity
        {
            get { return _OilCapacity; }
            set { SetField(ref _OilCapacity, value); }
        }

        /// <summary>
        /// The gearbox and differential triples mirror the oil triple field for field; a value in
        /// one triple is not copied into another.
        /// </summary>
        private string _GearboxOilType = "";
        public string GearboxOilType
        {
            get { return _GearboxOilType; }
            set { SetField(ref _GearboxOilType, value); }
        }

        private string _GearboxOilBrand = "";
        public string GearboxOilBrand
        {
            get { return _GearboxOilBrand; }
            set { SetField(ref _GearboxOilBrand, value); }
        }

        private string _GearboxOilCapacity = "";
        public string GearboxOilCapacity
        {
            get { return _GearboxOilCapacity; }
            set { SetField(ref _GearboxOilCapacity, value); }
        }

        private string _DifferentialOilType = "";
        public string DifferentialOilType
        {
            get { return _DifferentialOilType; }
            set { SetField(ref _DifferentialOilType, value); }
        }

        private string _DifferentialOilBrand = "";
        public string DifferentialOilBrand
        {
            get { return _DifferentialOilBrand; }
            set { SetField(ref _DifferentialOilBrand, value); }
        }

        private string _DifferentialOilCapacity = "";
        public string DifferentialOilCapacity
        {
            get { return _DifferentialOilCapacity; }
            set { SetField(ref _DifferentialOilCapacity, value); }
        }

        /// <summary>
        /// Coolant, brake fluid and power steering fluid complete the triples; their capacity
        /// fields are plain strings like the rest, with no unit attached.
        /// </summary>
        private string _CoolantType = "";
        public string CoolantType
        {
            get { return _CoolantType; }
            set { SetField(ref _CoolantType, value); }
        }

        private string _CoolantBrand = "";
        public string CoolantBrand
        {
            get { return _CoolantBrand; }
            set { SetField(ref _CoolantBrand, value); }
        }

        private string _CoolantCapacity = "";
        public string CoolantCapacity
        {
            get { return _CoolantCapacity; }
            set { SetField(ref _CoolantCapacity, value); }
        }

        private string _BrakeFluidType = "";
        public string BrakeFluidType
        {
            get { return _BrakeFluidType; }
            set { SetField(ref _BrakeFluidType, value); }
        }

        private string _BrakeFluidBrand = "";
        public string BrakeFluidBrand
        {
            get { return _BrakeFluidBrand; }
            set { SetField(ref _BrakeFluidBrand, value); }
        }

        private string _BrakeFluidCapacity = "";
        public string BrakeFluidCapacity
        {
            get { return _BrakeFluidCapacity; }
            set { SetField(ref _BrakeFluidCapacity, value); }
        }

        private string _PowerSteeringFluidType = "";
        public string PowerSteeringFluidType
        {
            get { return _PowerSteeringFluidType; }
            set { SetField(ref _PowerSteeringFluidType, value); }
        }

        private string _PowerSteeringFluidBrand = "";
        public string PowerSteeringFluidBrand
        {
            get { return _PowerSteeringFluidBrand; }
            set { SetField(ref _PowerSteeringFluidBrand, value); }
        }

        private string _PowerSteeringFluidCapacity = "";
        public string PowerSteeringFluidCapacity
        {
            get { return _PowerSteeringFluidCapacity; }
            set { SetField(ref _PowerSteeringFluidCapacity, value); }
        }

        /// <summary>
        /// Tyre details come in Front and Rear pairs for size, pressure, make, model, age and
        /// fitted odometer; each side has its own backing field, so setting one leaves the other
        /// unchanged.
        /// </summary>
        private string _TyreSizeFront = "";
        public string TyreSizeFront
        {
            get { return _TyreSizeFront; }
            set { SetField(ref _TyreSizeFront, value); }
        }

        private string _TyreSizeRear = "";
        public string TyreSizeRear
        {
            get { return _TyreSizeRear; }
            set { SetField(ref _TyreSizeRear, value); }
        }

        /// <summary>
        /// Pressures are text, so whatever unit or format is written into them is kept as is; ""
        /// means the entry is blank.
        /// </summary>
        private string _TyrePressureFront = "";
        public string TyrePressureFront
        {
            get { return _TyrePressureFront; }
            set { SetField(ref _TyrePressureFront, value); }
        }

        private string _TyrePressureRear = "";
        public string TyrePressureRear
        {
            get { return _TyrePressureRear; }
            set { SetField(ref _TyrePressureRear, value); }
        }

        private string _TyreMakeFront = "";
        public string TyreMakeFront
        {
            get { return _TyreMakeFront; }
            set { SetField(ref _TyreMakeFront, value); }
        }

        private string _TyreMakeRear = "";
        public string TyreMakeRear
        {
            get { return _TyreMakeRear; }
            set { SetField(ref _TyreMakeRear, value); }
        }

        private string _TyreModelFront = "";
        public string TyreModelFront
        {
            get { return _TyreModelFront; }
            set { SetField(ref _TyreModelFront, value); }
        }

        private string _TyreModelRear = "";
        public string TyreModelRear
        {
            get { return _TyreModelRear; }
            set { SetField(ref _TyreModelRear, value); }
        }

        /// <summary>
        /// TyreAgeFront and TyreAgeRear are strings rather than dates or numbers, so no age is
        /// computed from a fitting date here.
        /// </summary>
        private string _TyreAgeFront = "";
        public string TyreAgeFront
        {
            get { return _TyreAgeFront; }
            set { SetField(ref _TyreAgeFront, value); }
        }

        private string _TyreAgeRear = "";
        public string TyreAgeRear
        {
            get { return _TyreAgeRear; }
            set { SetField(ref _TyreAgeRear, value); }
        }

        /// <summary>
        /// The fitted-odometer readings are strings, unlike the long Odometer on MotData, so
        /// comparing a tyre's fitting reading with an MOT reading means parsing this text to a
        /// number first.
        /// </summary>
        private string _TyreFittedOdometerFront = "";
        public string TyreFittedOdometerFront
        {
            get { return _TyreFittedOdometerFront; }
            set { SetField(ref _TyreFittedOdometerFront, value); }
        }

        private string _TyreFittedOdometerRear = "";
        public string TyreFittedOdometerRear
        {
            get { return _TyreFittedOdometerRear; }
            set { SetField(ref _TyreFittedOdometerRear, value); }
        }

        /// <summary>
        /// ChassisVIN, ChassisV5C, EngineNumber and GearboxNumber are text with no length or
        /// character check here, so letters and leading zeros are preserved exactly.
        /// </summary>
        private string _ChassisVIN = "";
        public string ChassisVIN
        {
            get { return _ChassisVIN; }
            set { SetField(ref _ChassisVIN, value); }
        }

        private string _ChassisV5C = "";
        public string ChassisV5C
        {
            get { return _ChassisV5C; }
            set { SetField(ref _ChassisV5C, value); }
        }

        private string _EngineNumber = "";
        public string EngineNumber
        {
            get { return _EngineNumber; }
            set { SetField(ref _EngineNumber, value); }
        }

        private string _GearboxNumber = "";
        public string GearboxNumber
        {
            get { return _GearboxNumber; }
            set { SetField(ref _GearboxNumber, value); }
        }

        /// <summary>
        /// FreeText takes any note with no length limit in this class and starts as "" like every
        /// other property here.
        /// </summary>
        private string _FreeText = "";
        public string FreeText
        {
            get { return _FreeText; }
            set { SetField(ref _FreeText, value); }
        }

        /// <summary>
        /// Battery details are five strings; BatteryCCA is text too, so a rating such as "600" must
        /// be parsed before it can be compared or sorted numerically.
        /// </summary>
        private string _BatteryMake = "";
        public string BatteryMake
        {
            get { return _BatteryMake; }
            set { SetField(ref _BatteryMake, value); }
        }

        private string _BatteryModel = "";
        public string BatteryModel
        {
            get { return _BatteryModel; }
            set { SetField(ref _BatteryModel, value); }
        }

        private string _BatteryType = "";
        public string BatteryType
        {
            get { return _BatteryType; }
            set { SetField(ref _BatteryType, value); }
        }

        private string _BatteryCCA = "";
        public string BatteryCCA
        {
            get { return _BatteryCCA; }
            set { SetField(ref _BatteryCCA, value); }
        }

        /// <summary>
        /// BatteryPolaritySide accepts any text; no fixed set of allowed values is enforced here.
        /// </summary>
        private string _BatteryPolaritySide = "";
        public string BatteryPolaritySide
        {
            get { return _BatteryPolaritySide; }
            set { SetField(ref _BatteryPolaritySide, value); }
        }

    }
}
