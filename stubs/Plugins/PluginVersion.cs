// Stands in for Xam.Plugin.Version (namespaces Version.Plugin, Plugin.Version, Plugin.Version.Abstractions):
// the app's version, as Xamarin.Essentials.AppInfo reads it from the app's assembly.
namespace Plugin.Version.Abstractions
{
    public abstract class VersionInfo
    {
        public abstract string Version { get; }
    }
}

namespace Plugin.Version
{
    public class VersionImplementation : global::Plugin.Version.Abstractions.VersionInfo
    {
        public override string Version => global::Xamarin.Essentials.AppInfo.VersionString;
    }
}

namespace Version.Plugin
{
    public static class CrossVersion
    {
        public static global::Plugin.Version.VersionImplementation Current { get; } = new global::Plugin.Version.VersionImplementation();
    }
}
