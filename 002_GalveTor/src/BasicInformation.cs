/*
 * Holds the summary facts of one vehicle as nineteen settable properties, each backed by a private
 * field and written only through the SetField method inherited from BaseBindableObject. SetField
 * receives the field by reference, the new value and the property name as a string literal. Every
 * property except HasFullVin carries a Newtonsoft.Json JsonProperty attribute whose key equals the
 * property name. The class has no constructor logic and no rules across fields: flags such as
 * HasVehicleAge or HasFullVin are stored independently of the values beside them.
 */
using System;

namespace GalveTor
{
    /// <summary>
    /// Getters return the backing fields directly, so only writes go through the inherited
    /// SetField.
    /// </summary>
    public class BasicInformation : BaseBindableObject
    {
        #region Publics

        #region Properties

        // 1. VRM
        private string _Vrm;
        /// <summary>
        /// The JSON key is given explicitly, so renaming Vrm in C# would keep the serialized key
        /// "Vrm". The third argument to SetField is a hand-written literal, though, and would have
        /// to be renamed along with the property.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "Vrm")]
        public string Vrm
        {
            get
            {
                return this._Vrm;
            }
            // The Vrm text is passed to SetField without any trimming, format check or null check.
            set
            {
                this.SetField<string>(ref this._Vrm, value, "Vrm");
            }
        }

        // 2. Model
        private string _Model;
        [Newtonsoft.Json.JsonProperty(PropertyName = "Model")]
        public string Model
        {
            get
            {
                return this._Model;
            }
            set
            {
                this.SetField<string>(ref this._Model, value, "Model");
            }
        }

        // 3. Make
        private string _Make;
        [Newtonsoft.Json.JsonProperty(PropertyName = "Make")]
        public string Make
        {
            get
            {
                return this._Make;
            }
            set
            {
                this.SetField<string>(ref this._Make, value, "Make");
            }
        }

        // 4. Colour
        private string _Colour;
        [Newtonsoft.Json.JsonProperty(PropertyName = "Colour")]
        public string Colour
        {
            get
            {
                return this._Colour;
            }
            set
            {
                this.SetField<string>(ref this._Colour, value, "Colour");
            }
        }

        // 5. IsUnderThreeYearsOld
        private bool _IsUnderThreeYearsOld;
        /// <summary>
        /// A plain bool reads false until set, so a missing JSON value cannot be told apart from an
        /// explicit false.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "IsUnderThreeYearsOld")]
        public bool IsUnderThreeYearsOld
        {
            get
            {
                return this._IsUnderThreeYearsOld;
            }
            set
            {
                this.SetField<bool>(ref this._IsUnderThreeYearsOld, value, "IsUnderThreeYearsOld");
            }
        }

        // 6. VehicleAge
        private string _VehicleAge;
        /// <summary>
        /// VehicleAge is text, so no arithmetic or range check happens here, and it is not computed
        /// from ManufacturedDate or RegistrationPlateDate.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "VehicleAge")]
        public string VehicleAge
        {
            get
            {
                return this._VehicleAge;
            }
            set
            {
                this.SetField<string>(ref this._VehicleAge, value, "VehicleAge");
            }
        }

        // 7. HasVehicleAge
        private bool _HasVehicleAge;
        /// <summary>
        /// HasVehicleAge is stored on its own and setting VehicleAge does not touch it, so the two
        /// agree only if callers set both.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "HasVehicleAge")]
        public bool HasVehicleAge
        {
            get
            {
                return this._HasVehicleAge;
            }
            set
            {
                this.SetField<bool>(ref this._HasVehicleAge, value, "HasVehicleAge");
            }
        }

        // 8. Cc
        private string _Cc;
        /// <summary>
        /// Cc is text here, while DetailedInformation has a numeric ExactCc; nothing converts
        /// between them.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "Cc")]
        public string Cc
        {
            get
            {
                return this._Cc;
            }
            set
            {
                this.SetField<string>(ref this._Cc, value, "Cc");
            }
        }

        // 9. Body
        private string _Body;
        [Newtonsoft.Json.JsonProperty(PropertyName = "Body")]
        public string Body
        {
            get
            {
                return this._Body;
            }
            set
            {
                this.SetField<string>(ref this._Body, value, "Body");
            }
        }

        // 10. EngineNumber
        private string _EngineNumber;
        [Newtonsoft.Json.JsonProperty(PropertyName = "EngineNumber")]
        public string EngineNumber
        {
            get
            {
                return this._EngineNumber;
            }
            set
            {
                this.SetField<string>(ref this._EngineNumber, value, "EngineNumber");
            }
        }

        // 11. VehicleType
        private string _VehicleType;
        [Newtonsoft.Json.JsonProperty(PropertyName = "VehicleType")]
        public string VehicleType
        {
            get
            {
                return this._VehicleType;
            }
            set
            {
                this.SetField<string>(ref this._VehicleType, value, "VehicleType");
            }
        }
        // 12. Fuel
        private string _Fuel;
        /// <summary>
        /// Shares its C# name with DetailedInformation.Fuel, but that property maps to the JSON key
        /// "FuelType", while this one keeps "Fuel".
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "Fuel")]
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

        // 13. VinEndsWith
        private string _VinEndsWith;
        /// <summary>
        /// The VinEndsWith text goes to SetField with no length or character check.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "VinEndsWith")]
        public string VinEndsWith
        {
            get
            {
                return this._VinEndsWith;
            }
            set
            {
                this.SetField<string>(ref this._VinEndsWith, value, "VinEndsWith");
            }
        }

        // 14. HasFullVin
        private bool _HasFullVin;
        /// <summary>
        /// This is the only property in the class without a JsonProperty attribute, so nothing here
        /// fixes its JSON key. It is also set independently of VinEndsWith.
        /// </summary>
        public bool HasFullVin
        {
            get
            {
                return this._HasFullVin;
            }
            set
            {
                this.SetField<bool>(ref this._HasFullVin, value, "HasFullVin");
            }
        }

        // 15. RegistrationPlateDate
        private DateTime? _RegistrationPlateDate;
        /// <summary>
        /// Nullable, so null means the date was never set or was sent as null; the DateTime is
        /// passed on with no time-zone or Kind conversion here.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "RegistrationPlateDate")]
        public DateTime? RegistrationPlateDate
        {
            get
            {
                return this._RegistrationPlateDate;
            }
            set
            {
                this.SetField<DateTime?>(ref this._RegistrationPlateDate, value, "RegistrationPlateDate");
            }
        }

        // 16. ManufacturedDate
        private DateTime? _ManufacturedDate;
        [Newtonsoft.Json.JsonProperty(PropertyName = "ManufacturedDate")]
        public DateTime? ManufacturedDate
        {
            get
            {
                return this._ManufacturedDate;
            }
            set
            {
                this.SetField<DateTime?>(ref this._ManufacturedDate, value, "ManufacturedDate");
            }
        }

        // 17. AverageMileage
        private int _AverageMileage;
        /// <summary>
        /// A non-nullable int reads 0 when unset, the same as a real zero. Neither
        /// MileageAverageMessage nor MileageIssueIdentified is computed from it.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "AverageMileage")]
        public int AverageMileage
        {
            get
            {
                return this._AverageMileage;
            }
            set
            {
                this.SetField<int>(ref this._AverageMileage, value, "AverageMileage");
            }
        }

        // 18. MileageAverageMessage
        private string _MileageAverageMessage;
        [Newtonsoft.Json.JsonProperty(PropertyName = "MileageAverageMessage")]
        public string MileageAverageMessage
        {
            get
            {
                return this._MileageAverageMessage;
            }
            set
            {
                this.SetField<string>(ref this._MileageAverageMessage, value, "MileageAverageMessage");
            }
        }

        // 19. MileageIssueIdentified
        private bool? _MileageIssueIdentified;
        /// <summary>
        /// A bool? has three states: null when never set or sent as null, otherwise true or false.
        /// Unlike IsUnderThreeYearsOld, a missing value stays distinguishable from false.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "MileageIssueIdentified")]
        public bool? MileageIssueIdentified
        {
            get
            {
                return this._MileageIssueIdentified;
            }
            set
            {
                this.SetField<bool?>(ref this._MileageIssueIdentified, value, "MileageIssueIdentified");
            }
        }
        #endregion

        #endregion
    }
}
