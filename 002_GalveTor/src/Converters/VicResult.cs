/*
 * Shows a bool result as "PASS" or "FAIL", with empty text when no value is bound.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace GalveTor.Converters
{
    public class VicResult : BaseConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string retVal = "";

            // Unlike NCBText, this converter keeps null apart from false, so an absent result
            // shows nothing rather than "FAIL".
            if (value != null)
            {
                if ((bool)value)
                {
                    retVal = "PASS";
                }
                else
                {
                    retVal = "FAIL";
                }
            }

            return retVal;
        }
    }
}
