// Stands in for Plugin.DeviceInfo (CrossDeviceInfo): the same device as Xamarin.Essentials.DeviceInfo.
namespace Plugin.DeviceInfo
{
    public interface IDeviceInfo
    {
        string Version { get; }
    }

    public static class CrossDeviceInfo
    {
        public static IDeviceInfo Current { get; } = new DeviceInfoImplementation();
    }

    class DeviceInfoImplementation : IDeviceInfo
    {
        public string Version => global::Xamarin.Essentials.DeviceInfo.VersionString;
    }
}
