using System;
using System.Globalization;
using Xamarin.Forms;

namespace GalveTor.Converters
{
    public class DisplayNicknamePlaceholderConverter : BaseConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // True only for an empty nickname, so the placeholder shows instead.
            return (value as string).Equals(string.Empty);
        }
    }
}
