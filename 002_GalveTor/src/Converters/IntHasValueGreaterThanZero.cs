/*
 * Formats a nullable int as text only when it is positive, and otherwise shows "Not Available".
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace GalveTor.Converters
{
    public class IntHasValueGreaterThanZero : BaseConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string retVal = "Not Available";

            if (value != null)
            {
                int? temp = (int?)value;
                // The lifted comparison is false for null, zero and negatives, so 42 gives "42"
                // while 0 or -1 gives "Not Available".
                if(temp > 0)
                {
                    temp = (int?)value;
                    retVal = temp.ToString();
                }
            }

            return retVal;
        }
    }
}
