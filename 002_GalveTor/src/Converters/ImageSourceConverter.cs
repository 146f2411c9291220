/*
 * Converts a bound resource name into an ImageSource read from resources embedded in this
 * assembly. Anything other than a non-blank string gives null, and ConvertBack throws, so the
 * binding is one-way.
 */
using System;
using System.Reflection;
using Xamarin.Forms;

namespace GalveTor.Converters
{
    class ImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is string imageName && !string.IsNullOrWhiteSpace(imageName))
            {
                // Because this type's assembly is used, the name must be the full manifest
                // resource name of a resource compiled into the same assembly as this converter.
                var assembly = typeof(ImageSourceConverter).GetTypeInfo().Assembly;

                var image = ImageSource.FromResource(imageName, assembly);
                return image;
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
