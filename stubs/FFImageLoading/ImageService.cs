// Stands in for FFImageLoading.ImageService: holds the configuration and creates the disk cache folder.
using System;
using System.IO;
using FFImageLoading.Config;

namespace FFImageLoading
{
    public class ImageService
    {
        static readonly Lazy<ImageService> _instance = new Lazy<ImageService>(() => new ImageService());

        public static ImageService Instance => _instance.Value;

        public Configuration Config { get; private set; } = new Configuration();

        /// <summary>
        /// Only stores the settings and makes the cache folder; FFImageLoading also sets up caches
        /// and downloading.
        /// </summary>
        public void Initialize(Configuration configuration)
        {
            Config = configuration ?? new Configuration();
            if (string.IsNullOrEmpty(Config.DiskCachePath))
                return;
            try
            {
                Directory.CreateDirectory(Config.DiskCachePath);
            }
            catch (Exception ex)
            {
                Config.Logger?.Error("Disk cache " + Config.DiskCachePath, ex);
            }
        }
    }
}
