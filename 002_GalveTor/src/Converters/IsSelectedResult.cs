/*
 * Picks a colour for a selection state from the application resources: VSGreen when selected and
 * PlateBlue otherwise.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace GalveTor.Converters
{
    public class IsSelectedResult : BaseConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The PlateBlue lookup runs on every call, including null input, so that key must be
            // present and hold a Color. VSGreen is read only when the value is true.
            Color retVal = (Color)Application.Current.Resources["PlateBlue"]; ;

            if (value != null)
            {
                bool isSelected = (bool)value;
                if(isSelected)
                {
                    retVal = (Color)Application.Current.Resources["VSGreen"];
                }
            }

            return retVal;
        }
    }
}
