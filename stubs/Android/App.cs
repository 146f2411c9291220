// Stand-in for Android.App: manifest attributes, the Activity and Application lifecycle as the OS drives it
// (StartActivity creates the named activity and runs OnCreate/OnStart/OnResume), and the AlarmManager /
// PendingIntent / NotificationManager the head's reminder service uses (alarms kept in a file and fired
// on the main loop at their time; a shown notification is printed).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Newtonsoft.Json;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Theme { get; set; }
        public bool NoHistory { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public string Name { get; set; }
        public bool Exported { get; set; }
        public string Icon { get; set; }
        public string RoundIcon { get; set; }
        public bool MainLauncher { get; set; }
        public string Label { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string[] DataSchemes { get; set; }
        public string[] DataHosts { get; set; }
        public string DataPathPrefix { get; set; }
        public bool AutoVerify { get; set; }

        /// <summary>
        /// Categories are never consulted here, unlike Android, which requires every category of
        /// the intent to appear in the filter; a filter with no DataSchemes matches only an intent
        /// that carries no data.
        /// </summary>
        internal bool Matches(Intent intent)
        {
            if (intent.Action == null || !Actions.Contains(intent.Action)) return false;
            if (DataSchemes == null) return intent.Data == null;
            if (intent.Data == null || !Uri.TryCreate(intent.Data.ToString(), UriKind.Absolute, out var uri)) return false;
            return DataSchemes.Contains(uri.Scheme)
                && (DataHosts == null || DataHosts.Contains(uri.Host))
                && (DataPathPrefix == null || uri.AbsolutePath.StartsWith(DataPathPrefix, StringComparison.Ordinal));
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public bool Debuggable { get; set; }
    }

    public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }

    public partial class Application
    {
        /// <summary>The running application object (the OS creates exactly one).</summary>
        internal static Application Instance { get; private set; }
        readonly List<IActivityLifecycleCallbacks> lifecycleCallbacks = new List<IActivityLifecycleCallbacks>();

        public Application(IntPtr javaReference, JniHandleOwnership transfer) : this()
        {
            Instance = this;
            Context = this;
        }

        public virtual void OnCreate() { }
        public virtual void OnTerminate() { }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) { lock (lifecycleCallbacks) lifecycleCallbacks.Add(callback); }
        public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) { lock (lifecycleCallbacks) lifecycleCallbacks.Remove(callback); }

        internal static void Dispatch(Action<IActivityLifecycleCallbacks> call)
        {
            var app = Instance;
            if (app == null) return;
            IActivityLifecycleCallbacks[] list;
            lock (app.lifecycleCallbacks) list = app.lifecycleCallbacks.ToArray();
            foreach (var cb in list) call(cb);
        }

        public interface IActivityLifecycleCallbacks
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);
            void OnActivityDestroyed(Activity activity);
            void OnActivityPaused(Activity activity);
            void OnActivityResumed(Activity activity);
            void OnActivitySaveInstanceState(Activity activity, Bundle outState);
            void OnActivityStarted(Activity activity);
            void OnActivityStopped(Activity activity);
        }
    }

    public partial class Activity
    {
        static readonly List<Activity> stack = new List<Activity>();

        /// <summary>The activity on top of the task (what the screen shows), or null when none runs.</summary>
        public static Activity Top { get { lock (stack) return stack.LastOrDefault(); } }

        public Intent Intent { get; set; }
        public Application Application => Application.Instance;
        public IWindowManager WindowManager { get; } = new WindowManagerImpl();
        public Window Window { get; } = new Window();
        public bool IsFinishing { get; private set; }
        public bool IsDestroyed { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState) => Application.Dispatch(cb => cb.OnActivityCreated(this, savedInstanceState));
        public virtual void OnCreate(Bundle savedInstanceState, PersistableBundle persistentState) => OnCreate(savedInstanceState);
        protected virtual void OnStart() => Application.Dispatch(cb => cb.OnActivityStarted(this));
        protected virtual void OnResume() => Application.Dispatch(cb => cb.OnActivityResumed(this));
        protected virtual void OnPause() => Application.Dispatch(cb => cb.OnActivityPaused(this));
        protected virtual void OnStop() => Application.Dispatch(cb => cb.OnActivityStopped(this));
        protected virtual void OnDestroy() => Application.Dispatch(cb => cb.OnActivityDestroyed(this));
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }
        public virtual void OnBackPressed() => Finish();

        public void Finish()
        {
            if (IsFinishing) return;
            IsFinishing = true;
            Post(() =>
            {
                bool top = Top == this;
                if (top) OnPause();
                OnStop();
                Destroy();
                if (top) { var below = Top; if (below != null) { below.OnStart(); below.OnResume(); } }
            });
        }

        void Destroy()
        {
            lock (stack) stack.Remove(this);
            IsDestroyed = true;
            OnDestroy();
        }

        /// <summary>The app's process ended: its activities are gone without further callbacks.</summary>
        public static void ClearTask() { lock (stack) stack.Clear(); }

        /// <summary>The OS delivering an intent to this running activity.</summary>
        public void DeliverNewIntent(Intent intent) => OnNewIntent(intent);

        /// <summary>The user pressing the device's back key.</summary>
        public void PressBack() => OnBackPressed();

        /// <summary>The user pressing the home key (the app goes to the background) and opening it again from recents.</summary>
        public void PressHome() { OnPause(); OnStop(); }
        public void ReturnFromRecents() { OnStart(); OnResume(); }

        static void Post(Action action)
        {
            var looper = Looper.MainLooper;
            // With no main looper the action runs at once, inside the caller's own callback, where
            // Android would always run it later on the main thread.
            if (looper != null) looper.Post(action); else action();
        }

        /// <summary>The class an intent names: its component, or this app's activity whose [IntentFilter] matches.</summary>
        public static Type ResolveComponentType(Intent intent)
        {
            if (intent == null) return null;
            if (intent.Component != null)
                return intent.Component.Type ?? AppTypes().FirstOrDefault(t => t.FullName == intent.Component.ClassName);
            return AppTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t)
                && t.GetCustomAttributes(typeof(IntentFilterAttribute), false).Cast<IntentFilterAttribute>().Any(f => f.Matches(intent)));
        }

        static IEnumerable<Type> AppTypes() => AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(a =>
        {
            try { return a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        });

        /// <summary>Starts the activity an intent names, as the OS does (after the caller's current callback returns).
        /// An intent naming an activity already on top is delivered to it through OnNewIntent.
        /// Intents that no activity of this app handles belong to other apps: they are only printed.</summary>
        internal static void Launch(Context from, Intent intent)
        {
            var type = ResolveComponentType(intent);
            // Android throws ActivityNotFoundException when no installed app resolves an intent;
            // this stub prints and drops every intent that it can't resolve to an activity of this
            // app.
            if (type == null || !typeof(Activity).IsAssignableFrom(type))
            {
                Console.WriteLine("[android] started another app's activity: " + intent);
                return;
            }
            Post(() =>
            {
                var caller = Top;
                // Any activity of the same class on top gets OnNewIntent here, whereas Android
                // does so only for singleTop launches and pauses it first; in the default launch
                // mode Android creates a new instance.
                if (caller != null && caller.GetType() == type && !caller.IsFinishing)
                {
                    caller.OnNewIntent(intent);
                    return;
                }
                caller?.OnPause();
                var activity = (Activity)Activator.CreateInstance(type);
                activity.Intent = intent;
                lock (stack) stack.Add(activity);
                activity.OnCreate((Bundle)null);
                activity.OnStart();
                activity.OnResume();
                if (caller != null)
                {
                    caller.OnStop();
                    var attr = (ActivityAttribute)caller.GetType().GetCustomAttributes(typeof(ActivityAttribute), true).FirstOrDefault();
                    if (attr != null && attr.NoHistory) caller.Destroy();
                }
            });
        }

        sealed class WindowManagerImpl : IWindowManager
        {
            public Display DefaultDisplay { get; } = new Display();
        }
    }

    public enum AlarmType { RtcWakeup = 0, Rtc = 1, ElapsedRealtimeWakeup = 2, ElapsedRealtime = 3 }

    [Flags]
    public enum PendingIntentFlags { OneShot = 0x40000000, NoCreate = 0x20000000, CancelCurrent = 0x10000000, UpdateCurrent = 0x8000000, Immutable = 0x4000000 }

    public sealed class PendingIntent : Java.Lang.Object
    {
        internal enum Kind { Activity, Broadcast }
        internal Kind What { get; private set; }
        internal int RequestCode { get; private set; }
        internal Intent Intent { get; private set; }

        /// <summary>
        /// The context and flags are ignored: every call builds a new object, so NoCreate never
        /// gives null and UpdateCurrent or CancelCurrent change nothing, unlike Android.
        /// </summary>
        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            new PendingIntent { What = Kind.Broadcast, RequestCode = requestCode, Intent = intent };
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            new PendingIntent { What = Kind.Activity, RequestCode = requestCode, Intent = intent };

        public void Send()
        {
            var context = Application.Context;
            if (What == Kind.Broadcast) context.SendBroadcast(Intent); else context.StartActivity(Intent);
        }

        /// <summary>
        /// Android treats two PendingIntents as one when their intents' action, data, type,
        /// component and categories match; this compares only the kind, request code, component
        /// class name and action.
        /// </summary>
        internal bool SameAs(PendingIntent other) => other != null && What == other.What && RequestCode == other.RequestCode
            && Intent?.Component?.ClassName == other.Intent?.Component?.ClassName && Intent?.Action == other.Intent?.Action;
    }

    /// <summary>Alarms kept in DataDirectory/alarms.json; while the host runs, each fires at its time on the main loop.</summary>
    public sealed class AlarmManager : Java.Lang.Object
    {
        internal static readonly AlarmManager Instance = new AlarmManager();

        sealed class Alarm
        {
            public long TriggerAtMillis;
            public PendingIntent.Kind What;
            public int RequestCode;
            public string Action;
            public string Component;
            public Dictionary<string, string> Extras;
        }

        readonly object gate = new object();
        List<Alarm> alarms;
        bool timerStarted;

        string FilePath => Path.Combine(Context.DataDirectory, "alarms.json");

        List<Alarm> Alarms
        {
            get
            {
                if (alarms == null)
                    alarms = File.Exists(FilePath) ? JsonConvert.DeserializeObject<List<Alarm>>(File.ReadAllText(FilePath)) ?? new List<Alarm>() : new List<Alarm>();
                return alarms;
            }
        }

        void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(alarms, Formatting.Indented));
        }

        /// <summary>
        /// The alarm type is ignored and triggerAtMillis is always read as Unix epoch milliseconds,
        /// so an ElapsedRealtime value such as 60000, which Android measures from boot, is already
        /// at or before now and fires on the next tick.
        /// </summary>
        public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
            lock (gate)
            {
                Alarms.RemoveAll(a => operation.SameAs(ToPending(a)));
                Alarms.Add(new Alarm
                {
                    TriggerAtMillis = triggerAtMillis, What = operation.What, RequestCode = operation.RequestCode,
                    Action = operation.Intent.Action, Component = operation.Intent.Component?.ClassName,
                    Extras = operation.Intent.Extras?.values.ToDictionary(kv => kv.Key, kv => kv.Value)
                });
                Save();
            }
            StartTimer();
        }

        public void SetExactAndAllowWhileIdle(AlarmType type, long triggerAtMillis, PendingIntent operation) => Set(type, triggerAtMillis, operation);

        public void Cancel(PendingIntent operation)
        {
            lock (gate)
            {
                if (Alarms.RemoveAll(a => operation.SameAs(ToPending(a))) > 0) Save();
            }
        }

        static PendingIntent ToPending(Alarm a)
        {
            var intent = new Intent(a.Action);
            if (a.Component != null) intent.SetComponent(new ComponentName(Application.Context?.PackageName, a.Component));
            if (a.Extras != null) foreach (var kv in a.Extras) intent.PutExtra(kv.Key, kv.Value);
            return a.What == PendingIntent.Kind.Broadcast
                ? PendingIntent.GetBroadcast(null, a.RequestCode, intent, 0)
                : PendingIntent.GetActivity(null, a.RequestCode, intent, 0);
        }

        /// <summary>Checks the alarm list once a second on the main loop (the host calls this at start too).</summary>
        public void StartTimer()
        {
            var looper = Looper.MainLooper;
            lock (gate)
            {
                if (timerStarted || looper == null) return;
                timerStarted = true;
            }
            void Tick()
            {
                var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                List<Alarm> due;
                lock (gate)
                {
                    due = Alarms.Where(a => a.TriggerAtMillis <= now).ToList();
                    if (due.Count > 0) { Alarms.RemoveAll(due.Contains); Save(); }
                }
                foreach (var a in due) ToPending(a).Send();
                // Due alarms are polled once a second, so an alarm can fire up to about a second
                // after its time, and alarms fire only while this loop is running.
                looper.PostDelayed(Tick, 1000, true);
            }
            looper.PostDelayed(Tick, 0, true);
        }
    }

    public sealed class Notification : Java.Lang.Object
    {
        internal string Title, Text;
        internal PendingIntent ContentIntent;

        public sealed class Builder
        {
            readonly Notification n = new Notification();
            public Builder(Context context) { }
            public Builder(Context context, string channelId) { }
            public Builder SetContentTitle(string title) { n.Title = title; return this; }
            public Builder SetContentText(string text) { n.Text = text; return this; }
            public Builder SetContentIntent(PendingIntent intent) { n.ContentIntent = intent; return this; }
            /// <summary>
            /// Auto-cancel is ignored: NotificationManager.Open removes a tapped notification
            /// whatever this was set to, while Android leaves it showing when auto-cancel is off.
            /// </summary>
            public Builder SetAutoCancel(bool autoCancel) => this;
            public Builder SetSmallIcon(int icon) => this;
            public Notification Build() => n;
        }
    }

    /// <summary>Shows a notification by printing it; the last ones shown are kept so the host can open one.</summary>
    public sealed class NotificationManager : Java.Lang.Object
    {
        internal static readonly NotificationManager Instance = new NotificationManager();
        public static readonly Dictionary<int, Notification> Shown = new Dictionary<int, Notification>();

        public void Notify(int id, Notification notification)
        {
            lock (Shown) Shown[id] = notification;
            Console.WriteLine($"[notification {id}] {notification.Title}: {notification.Text}");
        }

        public void Cancel(int id) { lock (Shown) Shown.Remove(id); }

        /// <summary>The user tapping a shown notification (the latest when id is null): it goes and its content intent is sent.
        /// Returns false when no such notification is showing.</summary>
        public static bool Open(int? id)
        {
            Notification n;
            lock (Shown)
            {
                if (Shown.Count == 0 || (id != null && !Shown.ContainsKey(id.Value))) return false;
                int key = id ?? Shown.Keys.Last();
                n = Shown[key];
                Shown.Remove(key);
            }
            n.ContentIntent?.Send();
            return true;
        }
    }
}
