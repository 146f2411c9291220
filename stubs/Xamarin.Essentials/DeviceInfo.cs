// Stands in for Xamarin.Essentials.DeviceInfo, DevicePlatform, DeviceIdiom, DeviceDisplay and DisplayInfo:
// the device the Android stand-in plays (Android.OS.Build) and its screen.
using System;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Platform and Idiom are fixed to Android and Phone here, whereas the real DeviceInfo reads
    /// them from the running device.
    /// </summary>
    public static class DeviceInfo
    {
        public static string Model => global::Android.OS.Build.Model;

        public static string Manufacturer => global::Android.OS.Build.Manufacturer;

        public static string VersionString => global::Android.OS.Build.VERSION.Release;

        public static Version Version => Version.TryParse(VersionString.Contains(".") ? VersionString : VersionString + ".0", out var v) ? v : new Version(0, 0);

        public static DevicePlatform Platform => DevicePlatform.Android;

        public static DeviceIdiom Idiom => DeviceIdiom.Phone;
    }

    public readonly struct DevicePlatform
    {
        readonly string name;
        DevicePlatform(string name) { this.name = name; }
        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public override string ToString() => name ?? string.Empty;
    }

    public readonly struct DeviceIdiom
    {
        readonly string name;
        DeviceIdiom(string name) { this.name = name; }
        public static DeviceIdiom Phone { get; } = new DeviceIdiom("Phone");
        public override string ToString() => name ?? string.Empty;
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
    }

    public static class DeviceDisplay
    {
        // The phone screen the console host plays: 1080 x 2340 pixels at density 3 (360 x 780 units).
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(1080, 2340, 3);
    }
}
