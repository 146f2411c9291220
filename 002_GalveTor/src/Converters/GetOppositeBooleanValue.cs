/*
 * Inverts a bound boolean and returns a nullable bool that stays null for null input. A non-null
 * value that isn't a bool throws on the cast.
 */
using System;
using Xamarin.Forms;


namespace GalveTor.Converters
{
    public class GetOppositeBooleanValue : BaseConverter
    {


        public override object Convert(object value, Type targetType, object parameter,
           System.Globalization.CultureInfo culture)
        {
            bool? answer = null;

            if (value != null)
            {

                answer = !(bool)value;
            }
            return answer;
        }

    }

}
