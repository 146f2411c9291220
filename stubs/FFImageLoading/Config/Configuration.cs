// Stands in for FFImageLoading.Config.Configuration: the settings the Android head passes to ImageService.Initialize.
using System;
using System.Net.Http;
using FFImageLoading.Helpers;

namespace FFImageLoading.Config
{
    public class Configuration
    {
        public bool VerboseLogging { get; set; }
        public bool VerbosePerformanceLogging { get; set; }
        public bool VerboseMemoryCacheLogging { get; set; }
        public bool VerboseLoadingCancelledLogging { get; set; }
        public IMiniLogger Logger { get; set; }
        public HttpClient HttpClient { get; set; }
        public string DiskCachePath { get; set; }
        public TimeSpan DiskCacheDuration { get; set; } = TimeSpan.FromDays(30);
    }
}
