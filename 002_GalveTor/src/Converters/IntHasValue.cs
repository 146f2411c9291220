/*
 * Formats a nullable int as text, showing "Not Available" when it is null.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace GalveTor.Converters
{
    public class IntHasValue : BaseConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string retVal = "Not Available";

            if (value != null)
            {
                // Zero and negatives are still shown as numbers, so 0 gives "0". A non-int value
                // makes the cast throw.
                retVal = ((int?)value).ToString();
            }

            return retVal;
        }
    }
}
