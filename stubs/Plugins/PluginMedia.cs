// Stands in for Xam.Plugin.Media (CrossMedia, MediaFile and the options classes). There is no camera or
// gallery on the console: the host puts the image it wants "taken" or "picked" in CrossMedia.NextPhotoPath.
// Like the real plugin, the photo is returned as a fresh copy (which the app may move or delete); with no
// path given the user is taken to have cancelled and null is returned.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize { Small = 0, Medium = 1, Large = 2, Full = 3, Custom = 4, MaxWidthHeight = 5 }

    public enum CameraDevice { Rear = 0, Front = 1 }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
        public int CustomPhotoSize { get; set; } = 100;
        public int? MaxWidthHeight { get; set; }
        public int CompressionQuality { get; set; } = 100;
        public bool SaveMetaData { get; set; } = true;
    }

    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
        public int? MaxWidthHeight { get; set; }
        public int CompressionQuality { get; set; } = 100;
        public bool SaveMetaData { get; set; } = true;
        public bool SaveToAlbum { get; set; }
        public CameraDevice DefaultCamera { get; set; }
        public bool AllowCropping { get; set; }
    }

    public class MediaFile
    {
        public MediaFile(string path, string albumPath)
        {
            Path = path;
            AlbumPath = albumPath;
        }

        public string Path { get; }
        public string AlbumPath { get; }

        public Stream GetStream() => new FileStream(Path, FileMode.Open, FileAccess.Read, FileShare.Read);
    }

    public interface IMedia
    {
        Task<bool> Initialize();
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        bool IsPickPhotoSupported { get; }
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        /// <summary>Host seam: the image file the next take/pick returns (used once); null means the user cancels.</summary>
        public static string NextPhotoPath { get; set; }

        public static IMedia Current { get; } = new MediaImplementation();

        internal static string TakeNextPhotoPath()
        {
            var path = NextPhotoPath;
            NextPhotoPath = null;
            return path;
        }
    }

    class MediaImplementation : IMedia
    {
        public Task<bool> Initialize() => Task.FromResult(true);

        public bool IsCameraAvailable => true;
        public bool IsTakePhotoSupported => true;
        public bool IsPickPhotoSupported => true;

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
        {
            var source = CrossMedia.TakeNextPhotoPath();
            if (source == null)
                return Task.FromResult<MediaFile>(null);
            var copy = CopyToTemp(source, "Pick", Path.GetFileName(source));
            Console.WriteLine("[media] picked " + source);
            return Task.FromResult(new MediaFile(copy, null));
        }

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            var source = CrossMedia.TakeNextPhotoPath();
            if (source == null)
                return Task.FromResult<MediaFile>(null);
            var name = string.IsNullOrEmpty(options?.Name) ? "IMG_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + Path.GetExtension(source) : options.Name;
            var copy = CopyToTemp(source, options?.Directory ?? string.Empty, name);
            Console.WriteLine("[media] took photo " + source);
            return Task.FromResult(new MediaFile(copy, null));
        }

        static string CopyToTemp(string source, string directory, string name)
        {
            var folder = Path.Combine(Xamarin.Essentials.FileSystem.CacheDirectory, "Media", directory);
            Directory.CreateDirectory(folder);
            var target = Path.Combine(folder, name);
            File.Copy(source, target, true);
            return target;
        }
    }
}
