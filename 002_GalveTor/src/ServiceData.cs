/*
 * Keeps service and cambelt schedules as optional dates and mileages plus ten text detail slots,
 * each set through SetField from BaseBindableObject. The dates and mileages are nullable, so null
 * stands for "not recorded" and stays distinct from zero or DateTime.MinValue. The detail strings
 * start empty rather than null.
 */
using System;
namespace GalveTor
{
    public class ServiceData : BaseBindableObject
    {

        /// <summary>
        /// The due dates are independent of the mileage fields below; nothing here derives a date
        /// from a mileage or checks that the two agree.
        /// </summary>
        private Nullable<DateTime> _ServiceDueDate;
        public Nullable<DateTime> ServiceDueDate
        {
            get { return _ServiceDueDate; }
            set { SetField(ref _ServiceDueDate, value); }
        }

        private Nullable<DateTime> _CambeltDueDate;
        public Nullable<DateTime> CambeltDueDate
        {
            get { return _CambeltDueDate; }
            set { SetField(ref _CambeltDueDate, value); }
        }

        /// <summary>
        /// These mileages are nullable ints, unlike the plain int in MileageData, so a missing
        /// value reads as null; the int range caps a value at 2,147,483,647.
        /// </summary>
        private Nullable<int> _CambeltMileage;
        public Nullable<int> CambeltMileage
        {
            get { return _CambeltMileage; }
            set { SetField(ref _CambeltMileage, value); }
        }

        private Nullable<int> _ServiceMileage;
        public Nullable<int> ServiceMileage
        {
            get { return _ServiceMileage; }
            set { SetField(ref _ServiceMileage, value); }
        }

        /// <summary>
        /// The details are ten fixed, numbered properties rather than a list, so holding more
        /// entries means adding ServiceDetails11 onward by hand; each slot starts as "" so reading
        /// an untouched slot gives an empty string, not null.
        /// </summary>
        private string _ServiceDetails1 = "";
        public string ServiceDetails1
        {
            get { return _ServiceDetails1; }
            set { SetField(ref _ServiceDetails1, value); }
        }

        private string _ServiceDetails2 = "";
        public string ServiceDetails2
        {
            get { return _ServiceDetails2; }
            set { SetField(ref _ServiceDetails2, value); }
        }

        private string _ServiceDetails3 = "";
        public string ServiceDetails3
        {
            get { return _ServiceDetails3; }
            set { SetField(ref _ServiceDetails3, value); }
        }

        private string _ServiceDetails4 = "";
        public string ServiceDetails4
        {
            get { return _ServiceDetails4; }
            set { SetField(ref _ServiceDetails4, value); }
        }

        private string _ServiceDetails5 = "";
        public string ServiceDetails5
        {
            get { return _ServiceDetails5; }
            set { SetField(ref _ServiceDetails5, value); }
        }

        private string _ServiceDetails6 = "";
        public string ServiceDetails6
        {
            get { return _ServiceDetails6; }
            set { SetField(ref _ServiceDetails6, value); }
        }

        private string _ServiceDetails7 = "";
        public string ServiceDetails7
        {
            get { return _ServiceDetails7; }
            set { SetField(ref _ServiceDetails7, value); }
        }

        private string _ServiceDetails8 = "";
        public string ServiceDetails8
        {
            get { return _ServiceDetails8; }
            set { SetField(ref _ServiceDetails8, value); }
        }

        private string _ServiceDetails9 = "";
        public string ServiceDetails9
        {
            get { return _ServiceDetails9; }
            set { SetField(ref _ServiceDetails9, value); }
        }

        private string _ServiceDetails10 = "";
        public string ServiceDetails10
        {
            get { return _ServiceDetails10; }
            set { SetField(ref _ServiceDetails10, value); }
        }
    }
}
