/*
 * Holds the technical specification of a vehicle as thirty-one properties, each writing its
 * private field through the inherited SetField with the property name as a literal, and each
 * carrying a Newtonsoft.Json JsonProperty key. Counts and dimensions are int?, so a missing figure
 * stays null instead of 0, while labels and mixed values are strings. Only VehicleImageUrl alters
 * what it stores: a non-null value lacking "http" is swapped for a stock image path under
 * Constants.BASE_SERVICE_URL. Fuel is the one property whose JSON key, "FuelType", differs from
 * its C# name.
 */
using System;

namespace GalveTor
{
    /// <summary>
    /// Apart from the VehicleImageUrl setter, every setter forwards the value untouched; no setter
    /// here validates sizes, counts or speeds.
    /// </summary>
    public class DetailedInformation : BaseBindableObject
    {
        #region Publics

        #region Properties

        // 1. VehicleAccelerationMph
        private string _VehicleAccelerationMph;
        /// <summary>
        /// Kept as a string, so the acceleration figure stays text; nothing here parses it or
        /// checks a unit.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "VehicleAccelerationMph")]
        public string VehicleAccelerationMph
        {
            get
            {
                return this._VehicleAccelerationMph;
            }
            set
            {
                this.SetField<string>(ref this._VehicleAccelerationMph, value, "VehicleAccelerationMph");
            }
        }

        // 2. QtyGears
        private int? _QtyGears;
        /// <summary>
        /// int? lets null mean "not supplied", distinct from 0. The same holds for every count and
        /// dimension below that is typed int?.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "QtyGears")]
        public int? QtyGears
        {
            get
            {
                return this._QtyGears;
            }
            set
            {
                this.SetField<int?>(ref this._QtyGears, value, "QtyGears");
            }
        }

        // 3. ExactCc
        private int? _ExactCc;
        /// <summary>
        /// ExactCc is numeric, whereas BasicInformation.Cc is text; the two are neither linked nor
        /// cross-checked.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "ExactCc")]
        public int? ExactCc
        {
            get
            {
                return this._ExactCc;
            }
            set
            {
                this.SetField<int?>(ref this._ExactCc, value, "ExactCc");
            }
        }

        // 4. TyreFront
        private string _TyreFront;
        /// <summary>
        /// Front and rear tyres are separate free-text values, and nothing copies one to the other
        /// when they match.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "TyreFront")]
        public string TyreFront
        {
            get
            {
                return this._TyreFront;
            }
            set
            {
                this.SetField<string>(ref this._TyreFront, value, "TyreFront");
            }
        }

        // 5. TyreRear
        private string _TyreRear;
        [Newtonsoft.Json.JsonProperty(PropertyName = "TyreRear")]
        public string TyreRear
        {
            get
            {
                return this._TyreRear;
            }
            set
            {
                this.SetField<string>(ref this._TyreRear, value, "TyreRear");
            }
        }

        // 6. FuelDelivery
        private string _FuelDelivery;
        [Newtonsoft.Json.JsonProperty(PropertyName = "FuelDelivery")]
        public string FuelDelivery
        {
            get
            {
                return this._FuelDelivery;
            }
            set
            {
                this.SetField<string>(ref this._FuelDelivery, value, "FuelDelivery");
            }
        }

        // 7. WheelBaseOfVehicle
        private int? _WheelBaseOfVehicle;
        /// <summary>
        /// The type records only a whole number or null, with no unit attached; the same applies to
        /// VehicleHeight, VehicleWidth and VehicleLength.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "WheelBaseOfVehicle")]
        public int? WheelBaseOfVehicle
        {
            get
            {
                return this._WheelBaseOfVehicle;
            }
            set
            {
                this.SetField<int?>(ref this._WheelBaseOfVehicle, value, "WheelBaseOfVehicle");
            }
        }

        // 8. VehicleHeight
        private int? _VehicleHeight;
        [Newtonsoft.Json.JsonProperty(PropertyName = "VehicleHeight")]
        public int? VehicleHeight
        {
            get
            {
                return this._VehicleHeight;
            }
            set
            {
                this.SetField<int?>(ref this._VehicleHeight, value, "VehicleHeight");
            }
        }

        // 9. VehicleImageUrl
        private string _VehicleImageUrl;
        /// <summary>
        /// Newtonsoft.Json assigns properties through their setters, so values read from JSON also
        /// pass through the substitution below.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "VehicleImageUrl")]
        public string VehicleImageUrl
        {
            get
            {
                return this._VehicleImageUrl;
            }
            set
            {
                if (value != null && !value.Contains("http"))
                    this.SetField<string>(ref this._VehicleImageUrl, Constants.BASE_SERVICE_URL + "/assets/img/stock-image-not-found.jpg", "VehicleImageUrl");
                else
                    this.SetField<string>(ref this._VehicleImageUrl, value, "VehicleImageUrl");
            }
        }

        // 10. DoorCount
        private int? _DoorCount;
        /// <summary>
        /// Door, valve, seat and cylinder counts are all int?, so callers see 0 and null as
        /// different states.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "DoorCount")]
        public int? DoorCount
        {
            get
            {
                return this._DoorCount;
            }
            set
            {
                this.SetField<int?>(ref this._DoorCount, value, "DoorCount");
            }
        }

        // 11. ValveCount
        private int? _ValveCount;
        [Newtonsoft.Json.JsonProperty(PropertyName = "ValveCount")]
        public int? ValveCount
        {
            get
            {
                return this._ValveCount;
            }
            set
            {
                this.SetField<int?>(ref this._ValveCount, value, "ValveCount");
            }
        }

        // 12. ModelVersionWithStartAndEndDate
        private string _ModelVersionWithStartAndEndDate;
        /// <summary>
        /// Stored as one string; nothing here splits it into parts.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "ModelVersionWithStartAndEndDate")]
        public string ModelVersionWithStartAndEndDate
        {
            get
            {
                return this._ModelVersionWithStartAndEndDate;
            }
            set
            {
                this.SetField<string>(ref this._ModelVersionWithStartAndEndDate, value, "ModelVersionWithStartAndEndDate");
            }
        }

        // 13. Bhp
        private int? _Bhp;
        /// <summary>
        /// Bhp and KwOutputOfEngine are separate int? values, and neither is computed from the
        /// other, so they can disagree if set inconsistently.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "Bhp")]
        public int? Bhp
        {
            get
            {
                return this._Bhp;
            }
            set
            {
                this.SetField<int?>(ref this._Bhp, value, "Bhp");
            }
        }

        // 14. VehicleMaxSpeedMph
        private int? _VehicleMaxSpeedMph;
        /// <summary>
        /// VehicleMaxSpeedMph is a whole number, while VehicleAccelerationMph is text, so the two
        /// need different handling by callers.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "VehicleMaxSpeedMph")]
        public int? VehicleMaxSpeedMph
        {
            get
            {
                return this._VehicleMaxSpeedMph;
            }
            set
            {
                this.SetField<int?>(ref this._VehicleMaxSpeedMph, value, "VehicleMaxSpeedMph");
            }
        }

        // 15. KwOutputOfEngine
        private int? _KwOutputOfEngine;
        [Newtonsoft.Json.JsonProperty(PropertyName = "KwOutputOfEngine")]
        public int? KwOutputOfEngine
        {
            get
            {
                return this._KwOutputOfEngine;
            }
            set
            {
                this.SetField<int?>(ref this._KwOutputOfEngine, value, "KwOutputOfEngine");
            }
        }

        // 16. VehicleWidth
        private int? _VehicleWidth;
        [Newtonsoft.Json.JsonProperty(PropertyName = "VehicleWidth")]
        public int? VehicleWidth
        {
            get
            {
                return this._VehicleWidth;
            }
            set
            {
                this.SetField<int?>(ref this._VehicleWidth, value, "VehicleWidth");
            }
        }

        // 17. VehicleLength
        private int? _VehicleLength;
        [Newtonsoft.Json.JsonProperty(PropertyName = "VehicleLength")]
        public int? VehicleLength
        {
            get
            {
                return this._VehicleLength;
            }
            set
            {
                this.SetField<int?>(ref this._VehicleLength, value, "VehicleLength");
            }
        }

        // 18. GrossWeight
        private int? _GrossWeight;
        /// <summary>
        /// An int? cannot hold a fractional weight, and an absent weight reads as null.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "GrossWeight")]
        public int? GrossWeight
        {
            get
            {
                return this._GrossWeight;
            }
            set
            {
                this.SetField<int?>(ref this._GrossWeight, value, "GrossWeight");
            }
        }

        // 19. SeatCount
        private int? _SeatCount;
        [Newtonsoft.Json.JsonProperty(PropertyName = "SeatCount")]
        public int? SeatCount
        {
            get
            {
                return this._SeatCount;
            }
            set
            {
                this.SetField<int?>(ref this._SeatCount, value, "SeatCount");
            }
        }

        // 20. EngineAlignment
        private string _EngineAlignment;
        /// <summary>
        /// EngineAlignment, EngineLocation, CylinderLayout and DriveType are free-text labels; no
        /// fixed set of allowed values is enforced here.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "EngineAlignment")]
        public string EngineAlignment
        {
            get
            {
                return this._EngineAlignment;
            }
            set
            {
                this.SetField<string>(ref this._EngineAlignment, value, "EngineAlignment");
            }
        }

        // 21. VehicleTypeDescription
        private string _VehicleTypeDescription;
        [Newtonsoft.Json.JsonProperty(PropertyName = "VehicleTypeDescription")]
        public string VehicleTypeDescription
        {
            get
            {
                return this._VehicleTypeDescription;
            }
            set
            {
                this.SetField<string>(ref this._VehicleTypeDescription, value, "VehicleTypeDescription");
            }
        }

        // 22. EngineLocation
        private string _EngineLocation;
        [Newtonsoft.Json.JsonProperty(PropertyName = "EngineLocation")]
        public string EngineLocation
        {
            get
            {
                return this._EngineLocation;
            }
            set
            {
                this.SetField<string>(ref this._EngineLocation, value, "EngineLocation");
            }
        }

        // 23. CylinderCount
        private int? _CylinderCount;
        [Newtonsoft.Json.JsonProperty(PropertyName = "CylinderCount")]
        public int? CylinderCount
        {
            get
            {
                return this._CylinderCount;
            }
            set
            {
                this.SetField<int?>(ref this._CylinderCount, value, "CylinderCount");
            }
        }

        // 24. DriveType
        private string _DriveType;
        [Newtonsoft.Json.JsonProperty(PropertyName = "DriveType")]
        public string DriveType
        {
            get
            {
                return this._DriveType;
            }
            set
            {
                this.SetField<string>(ref this._DriveType, value, "DriveType");
            }
        }

        // 25. CylinderLayout
        private string _CylinderLayout;
        [Newtonsoft.Json.JsonProperty(PropertyName = "CylinderLayout")]
        public string CylinderLayout
        {
            get
            {
                return this._CylinderLayout;
            }
            set
            {
                this.SetField<string>(ref this._CylinderLayout, value, "CylinderLayout");
            }
        }

        // 26. EngineSize
        private string _EngineSize;
        /// <summary>
        /// EngineSize is a text label kept beside the numeric ExactCc; the two are independent and
        /// may be formatted differently.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "EngineSize")]
        public string EngineSize
        {
            get
            {
                return this._EngineSize;
            }
            set
            {
                this.SetField<string>(ref this._EngineSize, value, "EngineSize");
            }
        }

        // 27. Fuel
        private string _Fuel;
        /// <summary>
        /// Incoming JSON fills this property only through the key "FuelType", while the name passed
        /// to SetField stays "Fuel". By contrast, BasicInformation.Fuel maps to "Fuel".
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "FuelType")]
        public string Fuel
        {
            get
            {
                return this._Fuel;
            }
            set
            {
                this.SetField<string>(ref this._Fuel, value, "Fuel");
            }
        }

        // 28. BodyStyle
        private string _BodyStyle;
        [Newtonsoft.Json.JsonProperty(PropertyName = "BodyStyle")]
        public string BodyStyle
        {
            get
            {
                return this._BodyStyle;
            }
            set
            {
                this.SetField<string>(ref this._BodyStyle, value, "BodyStyle");
            }
        }

        // 29. EuroStatus
        private string _EuroStatus;
        /// <summary>
        /// EuroStatus, TransmissionType and DrivingPosition are also passed through unchanged, with
        /// no null check.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "EuroStatus")]
        public string EuroStatus
        {
            get
            {
                return this._EuroStatus;
            }
            set
            {
                this.SetField<string>(ref this._EuroStatus, value, "EuroStatus");
            }
        }

        // 30. TransmissionType
        private string _TransmissionType;
        [Newtonsoft.Json.JsonProperty(PropertyName = "TransmissionType")]
        public string TransmissionType
        {
            get
            {
                return this._TransmissionType;
            }
            set
            {
                this.SetField<string>(ref this._TransmissionType, value, "TransmissionType");
            }
        }

        // 31. DrivingPosition
        private string _DrivingPosition;
        /// <summary>
        /// Adding a property means repeating the same pattern: a private field, a JsonProperty key,
        /// a getter, and a setter calling SetField with the matching name literal.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "DrivingPosition")]
        public string DrivingPosition
        {
            get
            {
                return this._DrivingPosition;
            }
            set
            {
                this.SetField<string>(ref this._DrivingPosition, value, "DrivingPosition");
            }
        }
        #endregion

        #endregion
    }
}
