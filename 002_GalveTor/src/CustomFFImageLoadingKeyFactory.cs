using FFImageLoading.Forms;
using Xamarin.Forms;

namespace GalveTor
{
    /// <summary>
    /// Custom ff image loading key factory.
    /// </summary>
    public class CustomFFImageLoadingKeyFactory : ICacheKeyFactory
    {
        public static readonly CustomFFImageLoadingKeyFactory Instance = new CustomFFImageLoadingKeyFactory();

        /// <summary>
        /// Gets the key.
        /// </summary>
        /// <returns>The key.</returns>
        /// <param name="imageSource">Image source.</param>
        /// <param name="bindingContext">Binding context.</param>
        public string GetKey(ImageSource imageSource, object bindingContext)
        {
            // if imageSource == null then return null which will cancel the image loading
            if (imageSource == null)
            {
                return null;
            }

            // otherwise we can just make up any key or leave it blank

            string labelDescriptor = string.Empty;
            if (bindingContext is VehicleNotesPage)
            {
                labelDescriptor = "full";
            }
            else if (bindingContext is VelmeVikModel)
            {
                labelDescriptor = "thumb";
            }

            if (imageSource is UriImageSource uriImageSource)
            {
                return string.Format("{0}+uri+{1}", uriImageSource.Uri, labelDescriptor);
            }
            else if (imageSource is FileImageSource fileImageSource)
            {
                return string.Format("{0}+file+{1}", fileImageSource.File, labelDescriptor);
            }
            else if (imageSource is StreamImageSource streamImageSource)
            {
                return string.Format("{0}+stream+{1}", streamImageSource.Stream.GetHashCode(), labelDescriptor);
            }

            throw new System.NotImplementedException("ImageSource type not supported");
        }
    }
}
