/*
 * Returns true when a bound nullable int is positive, for visibility bindings.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace GalveTor.Converters
{
    public class DisplayUnits : BaseConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool retVal = false;

            if (value != null)
            {
                int? temp = (int?)value;
                // The lifted comparison is false for zero and negatives, so 5 gives true while 0
                // or -3 gives false. A non-int value makes the unboxing cast throw.
                if (temp > 0)
                {
                    retVal = true;
                }
            }

            return retVal;
        }
    }
}
