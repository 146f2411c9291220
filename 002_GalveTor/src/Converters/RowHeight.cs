/*
 * Gives a row height from a selection flag: 140 when selected and 55 otherwise.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace GalveTor.Converters
{
    public class RowHeight : BaseConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The height is returned as a double, matching Xamarin.Forms height properties. Null
            // or false keeps 55, and a non-bool value makes the unboxing cast throw.
            double retVal = 55;

            if (value != null)
            {
                bool isSelected = (bool)value;
                if (isSelected)
                {
                    retVal = 140;
                }
            }

            return retVal;
        }
    }
}
