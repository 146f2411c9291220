/*
 * Converts a bound nickname to a visibility flag that is true only for a non-empty string.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace GalveTor.Converters
{
    public class DisplayNicknameConverter : BaseConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !string.IsNullOrEmpty(value as string);
        }
    }
}
