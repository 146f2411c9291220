/*
 * Decides whether a placeholder should be visible in place of a photo, giving the complement of
 * DisplayImageConverter.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace GalveTor.Converters
{
    public class DisplayImagePlaceholderConverter : BaseConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Photo photo = value as Photo;

            // A null or non-Photo value falls through to true, so the placeholder shows whenever
            // there is no usable photo.
            if (photo != null)
            {
                return !photo.HasPhoto;
            }

            return true;
        }
    }
}
