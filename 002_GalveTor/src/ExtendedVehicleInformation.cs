/*
 * Groups a full vehicle report into five sections, each created as a new instance when this object
 * is built, so a chain such as BasicInformation.Vrm can be read on a fresh object without null
 * checks. Each section has a JsonProperty key equal to its name and is replaced only as a whole
 * through SetField.
 */
namespace GalveTor
{
    public class ExtendedVehicleInformation : BaseBindableObject
    {
        #region Publics

        #region Properties

        // 1. BasicInformation
        private BasicInformation _BasicInformation = new BasicInformation();
        /// <summary>
        /// The initializer runs per instance, so two ExtendedVehicleInformation objects never share
        /// a BasicInformation unless a caller assigns the same one to both.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "BasicInformation")]
        public BasicInformation BasicInformation
        {
            get { return this._BasicInformation; }
            // Setting a section passes the new reference to this object's SetField. Later changes
            // inside that section go through the section's own SetField instead.
            set
            {
                this.SetField<BasicInformation>(ref this._BasicInformation, value, "BasicInformation");
            }
        }

        // 2. DetailedInformation
        private DetailedInformation _DetailedInformation = new DetailedInformation();
        [Newtonsoft.Json.JsonProperty(PropertyName = "DetailedInformation")]
        public DetailedInformation DetailedInformation
        {
            get { return this._DetailedInformation; }
            set
            {
                this.SetField<DetailedInformation>(ref this._DetailedInformation, value, "DetailedInformation");
            }
        }

        // 3. EnvironmentalInformation
        private EnvironmentalInformation _EnvironmentalInformation = new EnvironmentalInformation();
        [Newtonsoft.Json.JsonProperty(PropertyName = "EnvironmentalInformation")]
        public EnvironmentalInformation EnvironmentalInformation
        {
            get { return this._EnvironmentalInformation; }
            set
            {
                this.SetField<EnvironmentalInformation>(ref this._EnvironmentalInformation, value, "EnvironmentalInformation");
            }
        }

        // 4. PreviousKeepersInformation
        private PreviousKeepersInformation _PreviousKeepersInformation = new PreviousKeepersInformation();
        /// <summary>
        /// Like the other sections, PreviousKeepersInformation starts non-null but can be set to
        /// null through this setter.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "PreviousKeepersInformation")]
        public PreviousKeepersInformation PreviousKeepersInformation
        {
            get { return this._PreviousKeepersInformation; }
            set
            {
                this.SetField<PreviousKeepersInformation>(ref this._PreviousKeepersInformation, value, "PreviousKeepersInformation");
            }
        }

        // 5. RoadTaxInformation
        private RoadTaxInformation _RoadTaxInformation = new RoadTaxInformation();
        [Newtonsoft.Json.JsonProperty(PropertyName = "RoadTaxInformation")]
        public RoadTaxInformation RoadTaxInformation
        {
            get { return this._RoadTaxInformation; }
            set
            {
                this.SetField<RoadTaxInformation>(ref this._RoadTaxInformation, value, "RoadTaxInformation");
            }
        }

        #endregion

        #endregion

    }
}
