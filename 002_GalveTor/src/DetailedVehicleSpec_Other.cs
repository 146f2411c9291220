/*
 * Carries the broad part of a vehicle specification: performance, engine layout, body, dimensions,
 * economy, safety ratings and tyre options. Every value except the tyre list is a string mapped to
 * a same-named JSON key by Newtonsoft.Json and stored through the inherited SetField, with no
 * parsing or unit handling. Most fields start as "Not Available", so missing JSON keys leave that
 * text. DriveType, VehicleGrossWeight, KerbWeightMin, KerbWeightMax and TyreOptions start as null
 * instead, so consumers must handle both kinds of empty value.
 */
using System.Collections.Generic;

namespace GalveTor
{
    /// <summary>
    /// Deserialized as one section of a larger spec object. The list of tyre options is the only
    /// nested data here, and each option nests further into front and rear configurations.
    /// </summary>
    public class DetailedVehicleSpec_Other : BaseBindableObject
    {
        /// <summary>
        /// Acceleration time is kept as the text received, so a value like "8.5" is never converted
        /// to a number. Sorting these strings orders them lexically, which puts "10.2" before
        /// "8.5".
        /// </summary>
        private string _Acceleration0To62Mph = "Not Available";
        [Newtonsoft.Json.JsonProperty(PropertyName = "Acceleration0To62Mph")]
        public string Acceleration0To62Mph
        {
            get { return _Acceleration0To62Mph; }
            set { SetField(ref _Acceleration0To62Mph, value); }
        }

        /// <summary>
        /// AxleName has the usual placeholder default, so an absent key and an explicit "Not
        /// Available" look the same after deserialization.
        /// </summary>
        private string _AxleName = "Not Available";
        [Newtonsoft.Json.JsonProperty(PropertyName = "AxleName")]
        public string AxleName
        {
            get { return _AxleName; }
            set { SetField(ref _AxleName, value); }
        }

        /// <summary>
        /// Unlike its neighbours, DriveType has no initializer, so it is null rather than "Not
        /// Available" when the JSON omits it. A reader that expects the placeholder gets null here
        /// instead.
        /// </summary>
        private string _DriveType;
        [Newtonsoft.Json.JsonProperty(PropertyName = "DriveType")]
        public string DriveType
        {
            get { return _DriveType; }
            set { SetField(ref _DriveType, value); }
        }

        /// <summary>
        /// Bhp and the later MaxPowerRpm are separate strings; nothing here relates the power
        /// figure to the rpm it is quoted at.
        /// </summary>
        private string _Bhp = "Not Available";
        [Newtonsoft.Json.JsonProperty(PropertyName = "Bhp")]
        public string Bhp
        {
            get { return _Bhp; }
            set { SetField(ref _Bhp, value); }
        }

        private string _Class = "Not Available";
        [Newtonsoft.Json.JsonProperty(PropertyName = "Class")]
        public string Class
        {
            get { return _Class; }
            set { SetField(ref _Class, value); }
        }

        /// <summary>
        /// CylinderConfig and Cylinders are independent strings, so a cylinder count and a layout
        /// text are never cross-checked.
        /// </summary>
        private string _CylinderConfig = "Not Available";
        [Newtonsoft.Json.JsonProperty(PropertyName = "CylinderConfig")]
        public string CylinderConfig
        {
            get { return _CylinderConfig; }
            set { SetField(ref _CylinderConfig, value); }
        }

        private string _Cylinders = "Not Available";
        [Newtonsoft.Json.JsonProperty(PropertyName = "Cylinders")]
        public string Cylinders
        {
            get { return _Cylinders; }
            set { SetField(ref _Cylinders, value); }
        }

        /// <summary>
        /// Doors and Seats are counts held as text, so "5" and "05" are different strings and
        /// compare unequal.
        /// </summary>
        private string _Doors = "Not Available";
        [Newtonsoft.Json.JsonProperty(PropertyName = "Doors")]
        public string Doors
        {
            get { return _Doors; }
            set { SetField(ref _Doors, value); }
        }

        private string _EngineAlignment = "Not Available";
        [Newtonsoft.Json.JsonProperty(PropertyName = "EngineAlignment")]
        public string EngineAlignment
        {
            get { return _EngineAlignment; }
            set { SetField(ref _EngineAlignment, value); }
        }

        private string _EnginePosition = "Not Available";
        [Newtonsoft.Json.JsonProperty(PropertyName = "EnginePosition")]
        public string EnginePosition
        {
            get { return _EnginePosition; }
            set { SetField(ref _EnginePosition, value); }
        }

        /// <summary>
        /// EuroStandard is stored verbatim, with no normalisation of its label format.
        /// </summary>
        private string _EuroStandard = "Not Available";
        [Newtonsoft.Json.JsonProperty(PropertyName = "EuroStandard")]
        public string EuroStandard
        {
            get { return _EuroStandard; }
            set { SetField(ref _EuroStandard, value); }
        }

        private string _FuelDelivery = "Not Available";
        [Newtonsoft.Json.JsonProperty(PropertyName = "FuelDelivery")]
        public string FuelDelivery
        {
            get { return _FuelDelivery; }
            set { SetField(ref _FuelDelivery, value); }
        }

        /// <summary>
        /// Gears is text, so no count or numeric range is enforced.
        /// </summary>
        private string _Gears = "Not Available";
        [Newtonsoft.Json.JsonProperty(PropertyName = "Gears")]
        public string Gears
        {
            get { return _Gears; }
            set { SetField(ref _Gears, value); }
        }

        /// <summary>
        /// Model, ModelRange and ModelSeries are three separate strings; nothing here combines them
        /// into one name or checks that they agree.
        /// </summary>
        private string _Model = "Not Available";
        [Newtonsoft.Json.JsonProperty(PropertyName = "Model")]
        public string Model
        {
            get { return _Model; }
            set { SetField(ref _Model, value); }
        }

        private string _ModelRange = "Not Available";
        [Newtonsoft.Json.JsonProperty(PropertyName = "ModelRange")]
        public string ModelRange
        {
            get { return _ModelRange; }
            set { SetField(ref _ModelRange, value); }
        }

        private string _Seats = "Not Available";
        [Newtonsoft.Json.JsonProperty(PropertyName = "Seats")]
        public string Seats
        {
            get { return _Seats; }
            set { SetField(ref _Seats, value); }
        }

        private string _SteeringPosition = "Not Available";
        [Newtonsoft.Json.JsonProperty(PropertyName = "SteeringPosition")]
        public string SteeringPosition
        {
            get { return _SteeringPosition; }
            set { SetField(ref _SteeringPosition, value); }
        }

        private string _TransmissionType = "Not Available";
        [Newtonsoft.Json.JsonProperty(PropertyName = "TransmissionType")]
        public string TransmissionType
        {
            get { return _TransmissionType; }
            set { SetField(ref _TransmissionType, value); }
        }

        private string _Valves = "Not Available";
        [Newtonsoft.Json.JsonProperty(PropertyName = "Valves")]
        public string Valves
        {
            get { return _Valves; }
            set { SetField(ref _Valves, value); }
        }

        /// <summary>
        /// WheelbaseMm carries its unit in the name while Height, Length and Width do not, so the
        /// unit of those three depends on whatever the JSON source supplies.
        /// </summary>
        private string _WheelbaseMm = "Not Available";
        [Newtonsoft.Json.JsonProperty(PropertyName = "WheelbaseMm")]
        public string WheelbaseMm
        {
            get { return _WheelbaseMm; }
            set { SetField(ref _WheelbaseMm, value); }
        }

        private string _CountryOfOrigin = "Not Available";
        [Newtonsoft.Json.JsonProperty(PropertyName = "CountryOfOrigin")]
        public string CountryOfOrigin
        {
            get { return _CountryOfOrigin; }
            set { SetField(ref _CountryOfOrigin, value); }
        }

        private string _Height = "Not Available";
        [Newtonsoft.Json.JsonProperty(PropertyName = "Height")]
        public string Height
        {
            get { return _Height; }
            set { SetField(ref _Height, value); }
        }

        private string _Length = "Not Available";
        [Newtonsoft.Json.JsonProperty(PropertyName = "Length")]
        public string Length
        {
            get { return _Length; }
            set { SetField(ref _Length, value); }
        }

        /// <summary>
        /// MaxSpeedMph is stored as text only, and no kilometre figure is derived from it here.
        /// </summary>
        private string _MaxSpeedMph = "Not Available";
        [Newtonsoft.Json.JsonProperty(PropertyName = "MaxSpeedMph")]
        public string MaxSpeedMph
        {
            get { return _MaxSpeedMph; }
            set { SetField(ref _MaxSpeedMph, value); }
        }

        private string _Width = "Not Available";
        [Newtonsoft.Json.JsonProperty(PropertyName = "Width")]
        public string Width
        {
            get { return _Width; }
            set { SetField(ref _Width, value); }
        }
        private string _ModelSeries = "Not Available";
        [Newtonsoft.Json.JsonProperty(PropertyName = "ModelSeries")]
        public string ModelSeries
        {
            get { return _ModelSeries; }
            set { SetField(ref _ModelSeries, value); }
        }

        /// <summary>
        /// TyreOptions has no initializer, so it is null rather than empty when the JSON omits the
        /// key, and code iterating it must check for null; an explicit empty JSON array gives an
        /// empty list. SetField receives the list reference itself, so later Add or Remove calls on
        /// that list change its contents without passing through this setter.
        /// </summary>
        private List<DetailedVehicleSpec_TyreOption> _TyreOptions;
        [Newtonsoft.Json.JsonProperty(PropertyName = "TyreOptions")]
        public List<DetailedVehicleSpec_TyreOption> TyreOptions
        {
            get { return _TyreOptions; }
            set { SetField(ref _TyreOptions, value); }
        }

        /// <summary>
        /// The five Ncap ratings are independent strings; NcapOverall is not computed here from the
        /// adult, child, pedestrian and safety values.
        /// </summary>
        private string _NcapAdult = "Not Available";
        [Newtonsoft.Json.JsonProperty(PropertyName = "NcapAdult")]
        public string NcapAdult
        {
            get { return _NcapAdult; }
            set { SetField(ref _NcapAdult, value); }
        }
        private string _NcapChild = "Not Available";
        [Newtonsoft.Json.JsonProperty(PropertyName = "NcapChild")]
        public string NcapChild
        {
            get { return _NcapChild; }
            set { SetField(ref _NcapChild, value); }
        }
        private string _NcapPedestrian = "Not Available";
        [Newtonsoft.Json.JsonProperty(PropertyName = "NcapPedestrian")]
        public string NcapPedestrian
        {
            get { return _NcapPedestrian; }
            set { SetField(ref _NcapPedestrian, value); }
        }
        private string _NcapSafety = "Not Available";
        [Newtonsoft.Json.JsonProperty(PropertyName = "NcapSafety")]
        public string NcapSafety
        {
            get { return _NcapSafety; }
            set { SetField(ref _NcapSafety, value); }
        }
        private string _NcapOverall = "Not Available";
        [Newtonsoft.Json.JsonProperty(PropertyName = "NcapOverall")]
        public string NcapOverall
        {
            get { return _NcapOverall; }
            set { SetField(ref _NcapOverall, value); }
        }

        /// <summary>
        /// MaxPowerRpm and MaxTorqueRpm are stored verbatim as text, and no numeric range check
        /// applies to them.
        /// </summary>
        private string _MaxPowerRpm = "Not Available";
        [Newtonsoft.Json.JsonProperty(PropertyName = "MaxPowerRpm")]
        public string MaxPowerRpm
        {
            get { return _MaxPowerRpm; }
            set { SetField(ref _MaxPowerRpm, value); }
        }
        private string _MaxTorqueRpm = "Not Available";
        [Newtonsoft.Json.JsonProperty(PropertyName = "MaxTorqueRpm")]
        public string MaxTorqueRpm
        {
            get { return _MaxTorqueRpm; }
            set { SetField(ref _MaxTorqueRpm, value); }
        }
        /// <summary>
        /// Torque is stored twice, in lb ft and in Nm, as separate strings. Setting one does not
        /// update the other, so a source that supplies only one leaves the other at "Not
        /// Available".
        /// </summary>
        private string _MaxTorqueLbFt = "Not Available";
        [Newtonsoft.Json.JsonProperty(PropertyName = "MaxTorqueLbFt")]
        public string MaxTorqueLbFt
        {
            get { return _MaxTorqueLbFt; }
            set { SetField(ref _MaxTorqueLbFt, value); }
        }
        private string _MaxTorqueNm = "Not Available";
        [Newtonsoft.Json.JsonProperty(PropertyName = "MaxTorqueNm")]
        public string MaxTorqueNm
        {
            get { return _MaxTorqueNm; }
            set { SetField(ref _MaxTorqueNm, value); }
        }

        /// <summary>
        /// The three mpg figures are independent strings; CombinedMpg is not derived from UrbanMpg
        /// and ExtraUrbanMpg here.
        /// </summary>
        private string _CombinedMpg = "Not Available";
        [Newtonsoft.Json.JsonProperty(PropertyName = "CombinedMpg")]
        public string CombinedMpg
        {
            get { return _CombinedMpg; }
            set { SetField(ref _CombinedMpg, value); }
        }

        private string _ExtraUrbanMpg = "Not Available";
        [Newtonsoft.Json.JsonProperty(PropertyName = "ExtraUrbanMpg")]
        public string ExtraUrbanMpg
        {
            get { return _ExtraUrbanMpg; }
            set { SetField(ref _ExtraUrbanMpg, value); }
        }
        private string _UrbanMpg = "Not Available";
        [Newtonsoft.Json.JsonProperty(PropertyName = "UrbanMpg")]
        public string UrbanMpg
        {
            get { return _UrbanMpg; }
            set { SetField(ref _UrbanMpg, value); }
        }

        /// <summary>
        /// ValveGear, ValvesPerCylinder and the earlier Valves are unrelated strings; for example,
        /// Valves is never checked against Cylinders times ValvesPerCylinder.
        /// </summary>
        private string _ValveGear = "Not Available";
        [Newtonsoft.Json.JsonProperty(PropertyName = "ValveGear")]
        public string ValveGear
        {
            get { return _ValveGear; }
            set { SetField(ref _ValveGear, value); }
        }
        private string _ValvesPerCylinder = "Not Available";
        [Newtonsoft.Json.JsonProperty(PropertyName = "ValvesPerCylinder")]
        public string ValvesPerCylinder
        {
            get { return _ValvesPerCylinder; }
            set { SetField(ref _ValvesPerCylinder, value); }
        }
        /// <summary>
        /// UnladenWeightForVans keeps the placeholder default, whereas the three weight properties
        /// after it default to null.
        /// </summary>
        private string _UnladenWeightForVans = "Not Available";
        [Newtonsoft.Json.JsonProperty(PropertyName = "UnladenWeightForVans")]
        public string UnladenWeightForVans
        {
            get { return _UnladenWeightForVans; }
            set { SetField(ref _UnladenWeightForVans, value); }
        }
        /// <summary>
        /// VehicleGrossWeight has no initializer and is null when the JSON omits it.
        /// </summary>
        private string _VehicleGrossWeight;
        [Newtonsoft.Json.JsonProperty(PropertyName = "VehicleGrossWeight")]
        public string VehicleGrossWeight
        {
            get { return _VehicleGrossWeight; }
            set { SetField(ref _VehicleGrossWeight, value); }
        }
        /// <summary>
        /// The kerb weight pair is not checked for order, so a minimum above the maximum is stored
        /// as given, and either one can be null while the other is set.
        /// </summary>
        private string _KerbWeightMin;
        [Newtonsoft.Json.JsonProperty(PropertyName = "KerbWeightMin")]
        public string KerbWeightMin
        {
            get { return _KerbWeightMin; }
            set { SetField(ref _KerbWeightMin, value); }
        }
        private string _KerbWeightMax;
        [Newtonsoft.Json.JsonProperty(PropertyName = "KerbWeightMax")]
        public string KerbWeightMax
        {
            get { return _KerbWeightMax; }
            set { SetField(ref _KerbWeightMax, value); }
        }


        /// <summary>
        /// Serialized under the key "GalveTorInternalSource" like any other property, so it travels
        /// with the rest of this section whenever the object is written out as JSON.
        /// </summary>
        private string _GalveTorInternalSource = "Not Available";
        [Newtonsoft.Json.JsonProperty(PropertyName = "GalveTorInternalSource")]
        public string GalveTorInternalSource
        {
            get { return _GalveTorInternalSource; }
            set { SetField(ref _GalveTorInternalSource, value); }
        }
    }
}
