using System;
using System.Globalization;
using Xamarin.Forms;

namespace GalveTor.Converters
{
    public class DisplayNicknamePlaceholderConverter : BaseConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // True for a missing or empty nickname, so the placeholder shows instead.
            return string.IsNullOrEmpty(value as string);
        }
    }
}
