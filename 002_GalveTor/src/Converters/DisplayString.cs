/*
 * Returns true when the bound value is a non-null string, for visibility bindings.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace GalveTor.Converters
{
    public class DisplayString : BaseConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool retVal = false;

            // An empty string still yields true. A value that is neither null nor a string makes
            // the cast throw.
            if (value != null && (string)value != null)
            {
                retVal = true;
            }

            return retVal;
        }
    }
}
