/*
 * Holds the charging and range figures of an electric vehicle as twenty-three string properties,
 * each written through the inherited SetField with its own name as a literal. None carries a
 * JsonProperty attribute, so unlike the sibling classes, their JSON keys are not fixed by
 * attributes. Minutes, percentages, kWh and miles are all kept as text, so nothing here parses
 * them, checks units or ties a charge duration to its percentage.
 */
using System;

namespace GalveTor
{
    /// <summary>
    /// Getters return the backing fields directly, and setters pass null or empty strings to
    /// SetField exactly as given.
    /// </summary>
    public class Electric : BaseBindableObject
    {

        #region Publics

        #region Properties

        // 1. Electric Vehicle Type
        private string _ElectricVehicleType;
        /// <summary>
        /// A free-text label; nothing here restricts it to a fixed list.
        /// </summary>
        public string ElectricVehicleType
        {
            get
            {
                return this._ElectricVehicleType;
            }
            set
            {
                // This setter and the next spell out SetField<string>, while from
                // WallPlugConnector onward the calls give no explicit type argument.
                this.SetField<string>(ref this._ElectricVehicleType, value, "ElectricVehicleType");
            }
        }

        // 2. Fast Charge Connector
        private string _FastChargeConnector;
        /// <summary>
        /// The connector properties are independent strings, so one can be set while the others
        /// stay null.
        /// </summary>
        public string FastChargeConnector
        {
            get
            {
                return this._FastChargeConnector;
            }
            set
            {
                this.SetField<string>(ref this._FastChargeConnector, value, "FastChargeConnector");
            }
        }

        // 3. Wall Plug Connector
        private string _WallPlugConnector;
        public string WallPlugConnector
        {
            get
            {
                return this._WallPlugConnector;
            }
            set
            {
                this.SetField(ref this._WallPlugConnector, value, "WallPlugConnector");
            }
        }

        // 4. Wall Box Connector
        private string _WallBoxConnector;
        public string WallBoxConnector
        {
            get
            {
                return this._WallBoxConnector;
            }
            set
            {
                this.SetField(ref this._WallBoxConnector, value, "WallBoxConnector");
            }
        }

        // 5. Maximum Electric Range (Miles)
        private string _MaxElectricRangeMiles;
        /// <summary>
        /// MaxElectricRangeMiles, BatteryCapacityKwh and EnergyConsumptionMpKwh are text, so a
        /// caller that wants to calculate with them must parse them itself; this class does no
        /// calculation.
        /// </summary>
        public string MaxElectricRangeMiles
        {
            get
            {
                return this._MaxElectricRangeMiles;
            }
            set
            {
                this.SetField(ref this._MaxElectricRangeMiles, value, "MaxElectricRangeMiles");
            }
        }

        // 6. Battery Capacity (kWh)
        private string _BatteryCapacityKwh;
        public string BatteryCapacityKwh
        {
            get
            {
                return this._BatteryCapacityKwh;
            }
            set
            {
                this.SetField(ref this._BatteryCapacityKwh, value, "BatteryCapacityKwh");
            }
        }

        // 7. Energy Consumption (MpKwh)
        private string _EnergyConsumptionMpKwh;
        public string EnergyConsumptionMpKwh
        {
            get
            {
                return this._EnergyConsumptionMpKwh;
            }
            set
            {
                this.SetField(ref this._EnergyConsumptionMpKwh, value, "EnergyConsumptionMpKwh");
            }
        }

        // 8. Power Electric (Kwh)
        private string _PowerElectricKwh;
        public string PowerElectricKwh
        {
            get
            {
                return this._PowerElectricKwh;
            }
            set
            {
                this.SetField(ref this._PowerElectricKwh, value, "PowerElectricKwh");
            }
        }

        // 9. OnBoardCharger Rate
        private string _OnBoardChargeRate;
        /// <summary>
        /// OnBoardChargeRate, OnBoardTimeMins and OnBoardPercentage are set separately, and setting
        /// one leaves the others as they were.
        /// </summary>
        public string OnBoardChargeRate
        {
            get
            {
                return this._OnBoardChargeRate;
            }
            set
            {
                this.SetField(ref this._OnBoardChargeRate, value, "OnBoardChargeRate");
            }
        }

        // 10. OnBoardCharger Duration (Mins)
        private string _OnBoardTimeMins;
        public string OnBoardTimeMins
        {
            get
            {
                return this._OnBoardTimeMins;
            }
            set
            {
                this.SetField(ref this._OnBoardTimeMins, value, "OnBoardTimeMins");
            }
        }

        // On Board Charger Percentage
        private string _OnBoardPercentage;
        public string OnBoardPercentage
        {
            get
            {
                return this._OnBoardPercentage;
            }
            set
            {
                this.SetField(ref this._OnBoardPercentage, value, "OnBoardPercentage");
            }
        }

        // On Board Charger 3 Pin Duration (Mins)
        private string _WallPlug3PinTimeMins;
        /// <summary>
        /// Each charging method from here on comes as a duration string and a percentage string,
        /// and the class does not check that both halves of a pair are present.
        /// </summary>
        public string WallPlug3PinTimeMins
        {
            get
            {
                return this._WallPlug3PinTimeMins;
            }
            set
            {
                this.SetField(ref this._WallPlug3PinTimeMins, value, "WallPlug3PinTimeMins");
            }
        }

        // On Board Charger 3 Pin Percentage
        private string _WallPlug3PinPercentage;
        public string WallPlug3PinPercentage
        {
            get
            {
                return this._WallPlug3PinPercentage;
            }
            set
            {
                this.SetField(ref this._WallPlug3PinPercentage, value, "WallPlug3PinPercentage");
            }
        }

        // 11. Wall Box 1 Phase AC Duration (Mins)
        private string _WallBox1PhaseAcTimeMins;
        /// <summary>
        /// The 1-phase and 3-phase wall box values are held separately, so one can be filled
        /// without the other.
        /// </summary>
        public string WallBox1PhaseAcTimeMins
        {
            get
            {
                return this._WallBox1PhaseAcTimeMins;
            }
            set
            {
                this.SetField(ref this._WallBox1PhaseAcTimeMins, value, "WallBox1PhaseAcTimeMins");
            }
        }

        // 11a. Wall Box 1 Phase AC Percentage
        private string _WallBox1PhaseAcPercentage;
        public string WallBox1PhaseAcPercentage
        {
            get
            {
                return this._WallBox1PhaseAcPercentage;
            }
            set
            {
                this.SetField(ref this._WallBox1PhaseAcPercentage, value, "WallBox1PhaseAcPercentage");
            }
        }

        // 11b. Wall Box 3 Phase AC Duration (Mins)
        private string _WallBox3PhaseAcTimeMins;
        public string WallBox3PhaseAcTimeMins
        {
            get
            {
                return this._WallBox3PhaseAcTimeMins;
            }
            set
            {
                this.SetField(ref this._WallBox3PhaseAcTimeMins, value, "WallBox3PhaseAcTimeMins");
            }
        }

        // 11b. Wall Box 3 Phase AC Percentage
        private string _WallBox3PhaseAcPercentage;
        public string WallBox3PhaseAcPercentage
        {
            get
            {
                return this._WallBox3PhaseAcPercentage;
            }
            set
            {
                this.SetField(ref this._WallBox3PhaseAcPercentage, value, "WallBox3PhaseAcPercentage");
            }
        }

        // 12. FC50 Duration (Mins)
        private string _FastChargeDc50KwTimeMins;
        /// <summary>
        /// The FastChargeDc50Kw, FastChargeDc100Kw and FastChargeDc350Kw entries follow the same
        /// duration-and-percentage pattern. Adding another rate means adding both fields, both
        /// properties and their matching name literals.
        /// </summary>
        public string FastChargeDc50KwTimeMins
        {
            get
            {
                return this._FastChargeDc50KwTimeMins;
            }
            set
            {
                this.SetField(ref this._FastChargeDc50KwTimeMins, value, "FastChargeDc50KwTimeMins");
            }
        }

        // 12a. FC50 Percentage
        private string _FastChargeDc50KwPercentage;
        public string FastChargeDc50KwPercentage
        {
            get
            {
                return this._FastChargeDc50KwPercentage;
            }
            set
            {
                this.SetField(ref this._FastChargeDc50KwPercentage, value, "FastChargeDc50KwPercentage");
            }
        }

        // 12b. FC100 Duration (Mins)
        private string _FastChargeDc100KwTimeMins;
        public string FastChargeDc100KwTimeMins
        {
            get
            {
                return this._FastChargeDc100KwTimeMins;
            }
            set
            {
                this.SetField(ref this._FastChargeDc100KwTimeMins, value, "FastChargeDc100KwTimeMins");
            }
        }

        // 12b. FC100 Percentage
        private string _FastChargeDc100KwPercentage;
        public string FastChargeDc100KwPercentage
        {
            get
            {
                return this._FastChargeDc100KwPercentage;
            }
            set
            {
                this.SetField(ref this._FastChargeDc100KwPercentage, value, "FastChargeDc100KwPercentage");
            }
        }

        // 12c. FC350 Duration (Mins)
        private string _FastChargeDc350KwTimeMins;
        public string FastChargeDc350KwTimeMins
        {
            get
            {
                return this._FastChargeDc350KwTimeMins;
            }
            set
            {
                this.SetField(ref this._FastChargeDc350KwTimeMins, value, "FastChargeDc350KwTimeMins");
            }
        }

        // 12c. FC350 Percentage
        private string _FastChargeDc350KwPercentage;
        public string FastChargeDc350KwPercentage
        {
            get
            {
                return this._FastChargeDc350KwPercentage;
            }
            set
            {
                // Like every other setter here, it hands the raw string to SetField, so no
                // trimming or "%" handling is done on assignment.
                this.SetField(ref this._FastChargeDc350KwPercentage, value, "FastChargeDc350KwPercentage");
            }
        }
        #endregion

        #endregion

    }
}
