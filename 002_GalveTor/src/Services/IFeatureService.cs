using System.Threading.Tasks;
using PCLStorage;
using Plugin.Media.Abstractions;

namespace GalveTor.Services
{
    /// <summary>
    /// File and photo helpers: the photo folder, the path separator and a photo as Base64 for upload.
    /// </summary>
    public interface IFeatureService
    {
        Task<IFolder> CreateOrGetPhotoFolder();

        char GetFilePathSeparator();

        string getBase64ForPhoto(Photo photo);

        string getBase64ForPhoto(MediaFile photo);
    }
}
