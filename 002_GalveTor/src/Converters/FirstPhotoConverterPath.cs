/*
 * Turns a Photo into an image source string. It prefers a file on the device and otherwise builds
 * a service URL from the photo's remote id.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace GalveTor.Converters
{
    public class FirstPhotoConverterPath : BaseConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Photo firstPhoto = (Photo)value;

            string photo = null;

            if (firstPhoto != null)
            {
                // The local copy wins whenever LocalFilePath is set, even if RemoteId is also
                // present.
                if(firstPhoto.LocalFilePath != null)
                {
                    photo = firstPhoto.LocalFilePath;
                }
                else
                {
                    // The URL is BASE_SERVICE_URL joined directly to /rest/image/ and the remote
                    // id. A null photo leaves the result null.
                    photo = Constants.BASE_SERVICE_URL + "/rest/image/" + firstPhoto.RemoteId;
                }
            }

            return photo;
        }
    }
}
