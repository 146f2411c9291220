/*
 * Describes a single MOT test: a pass/fail flag, test and expiry dates, the odometer in two forms,
 * identifiers, a dangerous-item count and two lists of text notices. Every setter routes through
 * SetField from BaseBindableObject, so any change handling lives in that base class. Dates and
 * numbers are non-nullable, so an unset record shows DateTime.MinValue, 0 and false instead of
 * null.
 */
using System;

namespace GalveTor
{
    public class MotData : BaseBindableObject
    {
        private bool _TestResult;
        public bool TestResult
        {
            get { return _TestResult; }
            set { SetField(ref _TestResult, value); }
        }

        private DateTime _TestDate;
        public DateTime TestDate
        {
            get { return _TestDate; }
            set { SetField(ref _TestDate, value); }
        }

        private DateTime _ExpiryDate;
        public DateTime ExpiryDate
        {
            get { return _ExpiryDate; }
            set { SetField(ref _ExpiryDate, value); }
        }

        /// <summary>
        /// Odometer holds the reading as a number while OdometerOriginal keeps a separate text
        /// copy; the two are assigned independently, and neither setter updates the other.
        /// </summary>
        private long _Odometer;
        public long Odometer
        {
            get { return _Odometer; }
            set { SetField(ref _Odometer, value); }
        }

        private string _OdometerOriginal;
        public string OdometerOriginal
        {
            get { return _OdometerOriginal; }
            set { SetField(ref _OdometerOriginal, value); }
        }

        private long _MotNumber;
        public long MotNumber
        {
            get { return _MotNumber; }
            set { SetField(ref _MotNumber, value); }
        }

        private string _MotReference;
        public string MotReference
        {
            get { return _MotReference; }
            set { SetField(ref _MotReference, value); }
        }

        private int _DangerousCount;
        public int DangerousCount
        {
            get { return _DangerousCount; }
            set { SetField(ref _DangerousCount, value); }
        }

        /// <summary>
        /// Both lists start as null, and only replacing the whole collection goes through this
        /// setter; adding or removing items calls the collection's own methods, not SetField.
        /// </summary>
        private RangeObservableCollection<string> _AdvisoryNoticeItems;
        public RangeObservableCollection<string> AdvisoryNoticeItems
        {
            get { return _AdvisoryNoticeItems; }
            set { SetField(ref _AdvisoryNoticeItems, value); }
        }

        private RangeObservableCollection<string> _ReasonsForFailure;
        public RangeObservableCollection<string> ReasonsForFailure
        {
            get { return _ReasonsForFailure; }
            set { SetField(ref _ReasonsForFailure, value); }
        }
    }
}
