/*
 * Holds a warranty renewal date, provider, policy number and contact number, each set through
 * SetField from BaseBindableObject; the strings start as "" while the nullable date starts as
 * null.
 */
using System;
namespace GalveTor
{
    public class WarrantyData : BaseBindableObject
    {
        private Nullable<DateTime> _RenewalDate;
        public Nullable<DateTime> RenewalDate
        {
            get { return _RenewalDate; }
            set { SetField(ref _RenewalDate, value); }
        }

        private string _Provider = "";
        public string Provider
        {
            get { return _Provider; }
            set { SetField(ref _Provider, value); }
        }

        /// <summary>
        /// PolicyNo and ContactNo are strings, so leading zeros and spaces are kept as entered.
        /// </summary>
        private string _PolicyNo = "";
        public string PolicyNo
        {
            get { return _PolicyNo; }
            set { SetField(ref _PolicyNo, value); }
        }

        private string _ContactNo = "";
        public string ContactNo
        {
            get { return _ContactNo; }
            set { SetField(ref _ContactNo, value); }
        }

    }
}
