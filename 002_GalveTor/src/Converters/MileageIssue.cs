/*
 * Passes a boxed bool straight through, mapping null to false.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace GalveTor.Converters
{
    public class MileageIssue : BaseConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool retVal = false;

            if (value != null)
            {
                // A non-bool value makes the unboxing cast throw. NoMileageIssue returns the
                // negation but also returns false on null.
                retVal = (bool)value;
            }

            return retVal;
        }
    }
}
