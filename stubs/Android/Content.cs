// Stand-in for Android.Content (Intent, ComponentName, Context members, SharedPreferences, BroadcastReceiver),
// Android.Content.PM and Android.Content.Res: the members the Android head calls.
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Android.Content
{
    public partial class Context
    {
        public const string AlarmService = "alarm";
        public const string NotificationService = "notification";

        /// <summary>Where this app's private files live (shared_prefs, alarms…). The host sets it before start.</summary>
        public static string DataDirectory { get; set; } = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "galvetor-android");

        public virtual Context ApplicationContext => Android.App.Application.Context ?? this;
        public virtual Resources Resources => Resources.System;
        public virtual string PackageName => "com.getgalvetor.galvetor";
        public virtual PackageManager PackageManager { get; } = new PackageManager();

        /// <summary>
        /// Ignores the configuration and returns this same context, whereas Android returns a new
        /// context whose resources use the given configuration, such as another font scale.
        /// </summary>
        public virtual Context CreateConfigurationContext(Configuration overrideConfiguration) => this;

        /// <summary>
        /// The mode argument is ignored here, whereas newer Android versions reject the
        /// world-readable and world-writeable modes with a SecurityException.
        /// </summary>
        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Open(name);

        /// <summary>
        /// Only the alarm and notification services exist here, and any other name gives null,
        /// whereas Android serves many other system services by name.
        /// </summary>
        public virtual object GetSystemService(string name)
        {
            switch (name)
            {
                case AlarmService: return Android.App.AlarmManager.Instance;
                case NotificationService: return Android.App.NotificationManager.Instance;
                default: return null;
            }
        }

        public virtual void StartActivity(Intent intent) => Android.App.Activity.Launch(this, intent);

        /// <summary>
        /// Delivery here happens at once on the calling thread and reaches only the receiver class
        /// named by the intent's component. Android delivers broadcasts asynchronously to every
        /// registered receiver whose filter matches.
        /// </summary>
        public virtual void SendBroadcast(Intent intent) => BroadcastReceiver.Deliver(this, intent);
    }

    public partial class ContextWrapper
    {
        /// <summary>
        /// Returns the wrapper itself, unlike Android, where a ContextWrapper returns the context
        /// it wraps.
        /// </summary>
        public Context BaseContext => this;
    }

    public enum FileCreationMode { Private = 0 }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(string pkg, string cls) { PackageName = pkg; ClassName = cls; }
        public ComponentName(Context context, Type cls) { PackageName = context?.PackageName; ClassName = cls.FullName; Type = cls; }
        public string PackageName { get; }
        public string ClassName { get; }
        internal Type Type { get; }
        public override string ToString() => "ComponentInfo{" + PackageName + "/" + ClassName + "}";
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(Context packageContext, Type type) { Component = new ComponentName(packageContext, type); }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string DataString => Data?.ToString();
        public ComponentName Component { get; private set; }
        public Bundle Extras { get; private set; }

        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent SetComponent(ComponentName component) { Component = component; return this; }
        public Intent SetAction(string action) { Action = action; return this; }

        public Intent PutExtras(Bundle extras)
        {
            if (extras == null) return this;
            if (Extras == null) Extras = new Bundle();
            foreach (var kv in extras.values) Extras.values[kv.Key] = kv.Value;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            if (Extras == null) Extras = new Bundle();
            Extras.PutString(name, value);
            return this;
        }

        public override string ToString()
        {
            var parts = new List<string>();
            if (Action != null) parts.Add("act=" + Action);
            if (Data != null) parts.Add("dat=" + Data);
            if (Component != null) parts.Add("cmp=" + Component.PackageName + "/" + Component.ClassName);
            if (Extras != null) parts.Add("(has extras)");
            return "Intent { " + string.Join(" ", parts) + " }";
        }
    }

    /// <summary>Receives broadcasts: an intent naming the receiver's class is delivered to a new instance.</summary>
    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);

        internal static void Deliver(Context context, Intent intent)
        {
            var type = Android.App.Activity.ResolveComponentType(intent);
            if (type == null || !typeof(BroadcastReceiver).IsAssignableFrom(type))
            {
                Console.WriteLine("[android] broadcast with no receiver in this app: " + intent);
                return;
            }
            ((BroadcastReceiver)Activator.CreateInstance(type)).OnReceive(context, intent);
        }
    }

    public interface ISharedPreferences
    {
        bool Contains(string key);
        string GetString(string key, string defValue);
        bool GetBoolean(string key, bool defValue);
        int GetInt(string key, int defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor Remove(string key);
        bool Commit();
        void Apply();
    }

    /// <summary>SharedPreferences kept as a JSON file under DataDirectory/shared_prefs/NAME.json.</summary>
    internal sealed class SharedPreferences : ISharedPreferences
    {
        static readonly Dictionary<string, SharedPreferences> open = new Dictionary<string, SharedPreferences>();
        readonly string path;
        readonly JObject values;
        readonly object gate = new object();

        SharedPreferences(string path)
        {
            this.path = path;
            values = File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
        }

        internal static SharedPreferences Open(string name)
        {
            var path = Path.Combine(Context.DataDirectory, "shared_prefs", name + ".json");
            lock (open)
            {
                if (!open.TryGetValue(path, out var prefs)) open[path] = prefs = new SharedPreferences(path);
                return prefs;
            }
        }

        public bool Contains(string key) { lock (gate) return values.ContainsKey(key); }
        /// <summary>
        /// A stored value of another JSON type gives the default in these getters, whereas
        /// Android's getters throw a ClassCastException when the key holds a value of a different
        /// type.
        /// </summary>
        public string GetString(string key, string defValue) { lock (gate) return values.TryGetValue(key, out var v) && v.Type == JTokenType.String ? (string)v : defValue; }
        public bool GetBoolean(string key, bool defValue) { lock (gate) return values.TryGetValue(key, out var v) && v.Type == JTokenType.Boolean ? (bool)v : defValue; }
        public int GetInt(string key, int defValue) { lock (gate) return values.TryGetValue(key, out var v) && v.Type == JTokenType.Integer ? (int)v : defValue; }
        public ISharedPreferencesEditor Edit() => new Editor(this);

        sealed class Editor : ISharedPreferencesEditor
        {
            readonly SharedPreferences prefs;
            readonly List<Action<JObject>> changes = new List<Action<JObject>>();
            public Editor(SharedPreferences prefs) { this.prefs = prefs; }
            public ISharedPreferencesEditor PutString(string key, string value) { changes.Add(o => { if (value == null) o.Remove(key); else o[key] = value; }); return this; }
            public ISharedPreferencesEditor PutBoolean(string key, bool value) { changes.Add(o => o[key] = value); return this; }
            public ISharedPreferencesEditor PutInt(string key, int value) { changes.Add(o => o[key] = value); return this; }
            public ISharedPreferencesEditor Remove(string key) { changes.Add(o => o.Remove(key)); return this; }
            /// <summary>
            /// Writes the file synchronously before returning, whereas Android's apply commits the
            /// change in memory and writes it to disk in the background.
            /// </summary>
            public void Apply() => Commit();
            public bool Commit()
            {
                lock (prefs.gate)
                {
                    foreach (var c in changes) c(prefs.values);
                    changes.Clear();
                    Directory.CreateDirectory(Path.GetDirectoryName(prefs.path));
                    var tmp = prefs.path + ".tmp";
                    File.WriteAllText(tmp, prefs.values.ToString(Formatting.Indented));
                    if (File.Exists(prefs.path)) File.Delete(prefs.path);
                    File.Move(tmp, prefs.path);
                }
                return true;
            }
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }
    [Flags] public enum PackageInfoFlags { MatchDefaultOnly = 0x10000 }

    public class ResolveInfo : Java.Lang.Object
    {
        public ResolveInfo(Type activity) { ActivityType = activity; }
        internal Type ActivityType { get; }
    }

    public class PackageManager : Java.Lang.Object
    {
        /// <summary>Only this app's own activities are installed here, so only intents naming one of them resolve.</summary>
        public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags)
        {
            var type = Android.App.Activity.ResolveComponentType(intent);
            return type != null && typeof(Android.App.Activity).IsAssignableFrom(type) ? new List<ResolveInfo> { new ResolveInfo(type) } : new List<ResolveInfo>();
        }
    }
}

namespace Android.Content.Res
{
    public class Configuration : Java.Lang.Object
    {
        public float FontScale { get; set; } = 1f;
    }

    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources System = new Resources();
        public Configuration Configuration { get; } = new Configuration();
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = Android.Util.DisplayMetrics.Device();
    }
}
