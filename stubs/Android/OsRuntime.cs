// Stand-in for Android.OS (Bundle, Build, Process), Android.Runtime (JNI ownership, uncaught exception
// event) and Android.Manifest: the members the Android head calls.
using System;
using System.Collections.Generic;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
        }
    }
}

namespace Android.OS
{
    public class BaseBundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public string GetString(string key) => key != null && values.TryGetValue(key, out var v) ? v : null;
        public string GetString(string key, string defaultValue) => key != null && values.TryGetValue(key, out var v) && v != null ? v : defaultValue;
        public void PutString(string key, string value) => values[key] = value;
        public ICollection<string> KeySet() => values.Keys;
        public override string ToString() => "Bundle[{" + string.Join(", ", System.Linq.Enumerable.Select(values, kv => kv.Key + "=" + kv.Value)) + "}]";
    }

    public class Bundle : BaseBundle
    {
        public Bundle() { }
        public Bundle(Bundle other) { if (other != null) foreach (var kv in other.values) values[kv.Key] = kv.Value; }
    }

    public class PersistableBundle : BaseBundle { }

    public enum BuildVersionCodes { Lollipop = 21, M = 23, O = 26, P = 28, Q = 29, R = 30, S = 31, Tiramisu = 33 }

    /// <summary>The device this stand-in plays: a generic emulator-like phone on API 33.</summary>
    public static class Build
    {
        public static string Brand => "generic";
        public static string Manufacturer => "Google";
        public static string Model => "sdk_gphone64_x86_64";
        public static string Type => "user";
        public static string Device => "emu64x";
        public static string Product => "sdk_gphone64_x86_64";

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
            public static string Release => "13";
        }
    }

    public static class Process
    {
        /// <summary>The host registers how to end the app's process (its own exit).</summary>
        public static Action<int> Killer { get; set; }
        public static int MyPid() => System.Diagnostics.Process.GetCurrentProcess().Id;
        public static void KillProcess(int pid)
        {
            if (Killer != null) Killer(pid); else Environment.Exit(0);
        }
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception e) { Exception = e; }
        public Exception Exception { get; }
        public bool Handled { get; set; }
    }

    public static class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        /// <summary>An exception escaped work on the main thread: the app's handlers may mark it handled,
        /// otherwise it is written to stderr (on a device the app would crash).</summary>
        public static void Raise(Exception e)
        {
            var args = new RaiseThrowableEventArgs(e);
            UnhandledExceptionRaiser?.Invoke(null, args);
            if (!args.Handled) Console.Error.WriteLine("[android] uncaught exception on main thread: " + e);
        }
    }
}
