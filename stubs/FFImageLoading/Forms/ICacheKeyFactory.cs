// Stands in for FFImageLoading.Forms.ICacheKeyFactory (GalveTor's CustomFFImageLoadingKeyFactory implements it).
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public interface ICacheKeyFactory
    {
        string GetKey(ImageSource imageSource, object bindingContext);
    }
}
