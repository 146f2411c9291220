/*
 * Shows a bound string, substituting "Not Available" when it is null.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace GalveTor.Converters
{
    public class StringHasValue : BaseConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string retVal = "Not Available";

            if (value != null)
            {
                // Only null is replaced. An empty or blank string passes through unchanged, and a
                // non-string value makes the cast throw.
                retVal = (string)value;
            }

            return retVal;
        }
    }
}
