/*
 * Shows the age of a date as whole years and months up to today, using NodaTime, or "Not
 * Available" when no date is bound.
 */
using NodaTime;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace GalveTor.Converters
{
    public class TimeSpanYrsMonths : BaseConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string retVal = "Not Available";

            if (value != null)
            {
                if (((DateTime?)value).HasValue)
                {
                    // Only the date part is kept, so any time of day in the value has no effect on
                    // the result.
                    LocalDate dateRegistered = new LocalDate(((DateTime?)value).Value.Year, ((DateTime?)value).Value.Month, ((DateTime?)value).Value.Day);
                    LocalDate dateToday = new LocalDate(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);

                    // Period.Between for two LocalDates counts years, then months, then days. The
                    // days are left out of the text, so an age of 3 years, 4 months and 20 days
                    // shows as "3 yrs 4 months".
                    Period yrsMonthsBetween = Period.Between(dateRegistered, dateToday);

                    retVal = yrsMonthsBetween.Years.ToString() + " yrs " + yrsMonthsBetween.Months.ToString() + " months";
                }
            }

            return retVal;
        }
    }
}
