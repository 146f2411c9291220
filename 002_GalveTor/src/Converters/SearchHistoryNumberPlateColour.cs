/*
 * Colours a number plate from a fuel type string, using StatusGreen for electric vehicles and
 * PlateBlue for everything else.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace GalveTor.Converters
{
    public class SearchHistoryNumberPlateColour : BaseConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Color retVal = (Color)Application.Current.Resources["PlateBlue"]; ;

            if(value != null)
            {
                string fuelType = (string)value;
                // Upper-casing the input makes the match case-insensitive, so "Electric" and
                // "electricity" both turn green. "Hybrid Electric" or an empty string stays blue.
                if(fuelType.ToUpper().Equals("ELECTRICITY") || fuelType.ToUpper().Equals("ELECTRIC")){
                    retVal = (Color)Application.Current.Resources["StatusGreen"];
                }
            }

            return retVal;
        }
    }
}
