/*
 * Implements the file and photo helpers, using PCLStorage for the app's local photo folder and
 * System.IO for the separator and Base64 encoding.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using PCLStorage;
using Plugin.Media.Abstractions;

namespace GalveTor.Services
{
    public class FeatureService : IFeatureService
    {
        private const string PHOTO_FOLDER_NAME = "Photos";

        public async Task<IFolder> CreateOrGetPhotoFolder()
        {
            try
            {
                // OpenIfExists returns the existing folder on later calls instead of failing.
                return await FileSystem.Current.LocalStorage.CreateFolderAsync(PHOTO_FOLDER_NAME, CreationCollisionOption.OpenIfExists);
            }
            catch (Exception e)
            {
                // Failures are logged and reported as null, so callers must null-check the result.
                Logger.Log(this, "CreateOrGetPhotoFolder failed:" + e.Message);
                return null;
            }
        }

        public char GetFilePathSeparator()
        {
            return Path.DirectorySeparatorChar;
        }

        public string getBase64ForPhoto(Photo photo)
        {
            // Reads the whole file into memory; Base64 grows it by a third, e.g. 3,000 bytes
            // become 4,000 characters.
            return Convert.ToBase64String(File.ReadAllBytes(photo.LocalFilePath));
        }

        public string getBase64ForPhoto(MediaFile photo)
        {
            return Convert.ToBase64String(File.ReadAllBytes(photo.Path));
        }
    }
}
