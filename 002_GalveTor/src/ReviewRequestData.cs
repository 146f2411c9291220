/*
 * Keeps the app use count and the date of the last review request, both nullable and null until
 * assigned.
 */
using System;

namespace GalveTor
{
    public class ReviewRequestData : BaseBindableObject
    {
        private int? _AppUseTotal;
        private DateTime? _LastReviewRequestDate;

        public int? AppUseTotal
        {
            get { return _AppUseTotal; }
            set { SetField(ref _AppUseTotal, value); }
        }

        public DateTime? LastReviewRequestDate
        {
            get { return _LastReviewRequestDate; }
            // Only this setter passes the property name as a literal, which a rename would not
            // update.
            set { SetField(ref _LastReviewRequestDate, value, "LastReviewRequestDate"); }
        }
    }
}
