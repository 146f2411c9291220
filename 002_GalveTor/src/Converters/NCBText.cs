/*
 * Shows a bool as "Yes" or "No".
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace GalveTor.Converters
{
    public class NCBText : BaseConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null and false both give "No", so the output cannot tell them apart.
            string retVal = "No";

            if (value != null)
            {
                if ((bool)value)
                {
                    retVal = "Yes";
                }
            }

            return retVal;
        }
    }
}
