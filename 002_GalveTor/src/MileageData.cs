/*
 * Pairs a test date with an integer mileage; neither is nullable, so an unset instance reports
 * DateTime.MinValue and 0 rather than null.
 */
using System;

namespace GalveTor
{
    public class MileageData : BaseBindableObject
    {
        private DateTime _TestDate;
        public DateTime TestDate
        {
            get { return _TestDate; }
            set { SetField(ref _TestDate, value); }
        }

        private int _Mileage;
        public int Mileage
        {
            get { return _Mileage; }
            set { SetField(ref _Mileage, value); }
        }
    }
}
