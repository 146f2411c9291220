/*
 * Binding converter that passes the ConverterParameter straight through as its result and
 * disregards the bound value.
 */
using Xamarin.Forms;
using System;

namespace GalveTor.Converters
{
    public class MotDataStatusConverter : IValueConverter
    {
        #region methods
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null parameter gives a null result.
            return parameter;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Converting back yields an empty string for every input.
            return "";
        }

        #endregion
    }
}
