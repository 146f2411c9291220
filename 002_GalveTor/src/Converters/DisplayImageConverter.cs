/*
 * Decides whether a photo image should be visible, returning true only for a Photo that reports
 * HasPhoto.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace GalveTor.Converters
{
    public class DisplayImageConverter : BaseConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The as cast turns a null or non-Photo value into null, so such input returns false
            // instead of throwing. DisplayImagePlaceholderConverter gives the opposite answer.
            Photo photo = value as Photo;

            if(photo != null && photo.HasPhoto)
            {
                return true;
            }

            return false;
        }
    }
}
