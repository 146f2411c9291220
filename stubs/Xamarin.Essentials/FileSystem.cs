// Stands in for Xamarin.Essentials.FileSystem: the app's private files and cache folders, under the
// Android stand-in's data directory (Android.Content.Context.DataDirectory, set by the host).
using System.IO;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public static string AppDataDirectory => Directory.CreateDirectory(Path.Combine(global::Android.Content.Context.DataDirectory, "files")).FullName;

        public static string CacheDirectory => Directory.CreateDirectory(Path.Combine(global::Android.Content.Context.DataDirectory, "cache")).FullName;
    }
}
