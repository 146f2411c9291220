/*
 * Holds one entry of the user's vehicle search history: registration, make, model, year, fuel
 * type, time of search, an IsANPRSearch marker and a selection flag. Every setter passes its
 * property name to SetField as a string literal, so renaming a property means updating that string
 * by hand.
 */
using System;

namespace GalveTor
{
    public class SearchHistoryModel : BaseBindableObject
    {
        private string _VehicleReg;
        private string _VehicleMake;
        private string _VehicleModel;
        private string _VehicleYear;
        private string _VehicleFuelType;
        /// <summary>
        /// A non-nullable DateTime, so it reads as DateTime.MinValue until it is set.
        /// </summary>
        private DateTime _TimeOfSearch;
        /// <summary>
        /// IsANPRSearch is a string rather than a bool and starts empty rather than null, so any
        /// check on it is a string comparison.
        /// </summary>
        private string _IsANPRSearch = "";
        private bool _Selected;

        public string VehicleReg
        {
            get { return _VehicleReg; }
            set { SetField(ref _VehicleReg, value, "VehicleReg"); }
        }

        public string VehicleMake
        {
            get { return _VehicleMake; }
            set { SetField(ref _VehicleMake, value, "VehicleMake"); }
        }

        public string VehicleModel
        {
            get { return _VehicleModel; }
            set { SetField(ref _VehicleModel, value, "VehicleModel"); }
        }

        public string VehicleYear
        {
            get { return _VehicleYear; }
            set { SetField(ref _VehicleYear, value, "VehicleYear"); }
        }

        public string VehicleFuelType
        {
            get { return _VehicleFuelType; }
            set { SetField(ref _VehicleFuelType, value, "VehicleFuelType"); }
        }

        public DateTime TimeOfSearch
        {
            get { return _TimeOfSearch; }
            set { SetField(ref _TimeOfSearch, value, "TimeOfSearch"); }
        }

        public string IsANPRSearch
        {
            get { return _IsANPRSearch; }
            set { SetField(ref _IsANPRSearch, value, "IsANPRSearch"); }
        }

        public bool Selected
        {
            get { return _Selected; }
            set { SetField(ref _Selected, value, "Selected"); }
        }
    }
}
