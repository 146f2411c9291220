// The Android OS and screen for the console (stands in for the device): creates MainApplication, launches
// SplashActivity, runs the main-thread loop, tells pages when they appear, shows alerts, and turns the
// commands below into what a user's finger would do. Tests drive the app through this same class.
//   tap NAME-or-TEXT | type NAME TEXT | enter NAME (return key) | back | swipe TEXT (a list row's swipe item) | drag TEXT to TEXT (a row held and dropped on another) | screen | push JSON | photo PATH | intent URL | home | open | scroll |
//   notification [ID] (tap a shown notification, the latest by default) | quit
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using GalveTor.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace AndroidHost
{
    public sealed class Host
    {
        Looper looper;
        Thread mainThread;
        readonly List<object> dialogs = new List<object>();   // AlertArguments / ActionSheetArguments, oldest first
        List<Page> visiblePages = new List<Page>();
        DateTime commandStartUtc = DateTime.UtcNow;
        Logcat logcat;
        TextWriter consoleOut, consoleError;

        /// <summary>How long the main loop must stay quiet before the screen counts as settled.</summary>
        public TimeSpan Quiet { get; set; } = TimeSpan.FromMilliseconds(int.TryParse(System.Environment.GetEnvironmentVariable("ANDROID_HOST_QUIET_MS"), out var ms) ? ms : 700);
        /// <summary>The longest a command waits for the app (a spinner keeps it waiting).</summary>
        public TimeSpan MaxWait { get; set; } = TimeSpan.FromSeconds(30);
        public bool IsRunning { get; private set; }
        public string DataDirectory { get; private set; }
        /// <summary>Where the app's standard output and error go (as on Android, they are not on the screen).</summary>
        public string LogcatPath => Path.Combine(DataDirectory, "logcat.txt");

        /// <summary>Starts the app as Android would and returns the first screen.
        /// Arguments: --set KEY=VALUE (stored in the app's local storage before start; true/false are stored
        /// as booleans), --data DIR (the app's private data folder; its config/ then holds $XDG_CONFIG_HOME).</summary>
        public string Start(params string[] args)
        {
            var sets = new List<KeyValuePair<string, string>>();
            string data = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--set" && i + 1 < args.Length)
                {
                    var kv = args[++i];
                    int eq = kv.IndexOf('=');
                    if (eq <= 0) throw new ArgumentException("--set needs KEY=VALUE: " + kv);
                    sets.Add(new KeyValuePair<string, string>(kv.Substring(0, eq), kv.Substring(eq + 1)));
                }
                else if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
                else throw new ArgumentException("unknown argument: " + args[i]);
            }

            // The app's files (and Calrira's store, which goes to the config folder) must land in real folders.
            if (data == null)
            {
                var config = System.Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
                if (string.IsNullOrEmpty(config)) config = Path.Combine(System.Environment.GetEnvironmentVariable("HOME") ?? ".", ".config");
                data = Path.Combine(config, "galvetor-android");
            }
            DataDirectory = Path.GetFullPath(data);
            var appConfig = Directory.CreateDirectory(Path.Combine(DataDirectory, "config")).FullName;
            System.Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appConfig);
            // The app's documents folder (SpecialFolder.MyDocuments) is the XDG documents folder named in the config folder's
            // user-dirs.dirs: it lies under the data folder, so a run writes nothing in the directory it is started from.
            File.WriteAllText(Path.Combine(appConfig, "user-dirs.dirs"),
                "XDG_DOCUMENTS_DIR=\"" + Directory.CreateDirectory(Path.Combine(DataDirectory, "documents")).FullName + "\"\n");
            Context.DataDirectory = DataDirectory;
            consoleOut = Console.Out;
            consoleError = Console.Error;
            logcat = new Logcat(LogcatPath);
            Console.SetOut(logcat);
            Console.SetError(logcat);
            Android.OS.Process.Killer = pid => { IsRunning = false; Console.WriteLine("[android] app process ended"); };

            using (var ready = new ManualResetEventSlim())
            {
                mainThread = new Thread(() =>
                {
                    Looper.PrepareMainLooper();
                    looper = Looper.MainLooper;
                    ready.Set();
                    looper.Loop();
                }) { IsBackground = true, Name = "main" };
                mainThread.Start();
                ready.Wait();
            }

            IsRunning = true;
            RunOnMain(() =>
            {
                MessagingCenter.Subscribe<Page, AlertArguments>(this, "Xamarin.SendAlert", (page, a) => dialogs.Add(a));
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, "Xamarin.ShowActionSheet", (page, a) => dialogs.Add(a));

                var app = new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
                var storage = new LocalStorageServiceAndroid();
                foreach (var kv in sets)
                {
                    if (bool.TryParse(kv.Value, out var b)) storage.storeBoolean(kv.Key, b); else storage.storeString(kv.Key, kv.Value);
                }
                app.OnCreate();
                ((AlarmManager)app.GetSystemService(Context.AlarmService)).StartTimer();
                looper.PostDelayed(Frame, 50, true);

                var launch = new Intent(app, typeof(SplashActivity));
                launch.SetAction(Intent.ActionMain);
                app.StartActivity(launch);
            });
            return Settle();
        }

        /// <summary>Runs one command and returns what the screen then shows (preceded by any message about the command).</summary>
        public string Execute(string command)
        {
            if (!IsRunning) return "(the app is not running)";
            commandStartUtc = DateTime.UtcNow;
            command = command.Trim();
            if (command == "quit")
            {
                Stop();
                return "(quit)";
            }
            string message = null;
            RunOnMain(() => message = Dispatch(command));
            if (!IsRunning) return message ?? "(the app has ended)";
            var screen = Settle();
            return message == null ? screen : message + "\n" + screen;
        }

        /// <summary>The current screen as text (after letting the app settle).</summary>
        public string Screen() => IsRunning ? Settle() : "(the app is not running)";

        public void Stop()
        {
            if (looper == null) return;
            try
            {
                RunOnMain(() =>
                {
                    MessagingCenter.Unsubscribe<Page, AlertArguments>(this, "Xamarin.SendAlert");
                    MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, "Xamarin.ShowActionSheet");
                    Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync(false);
                    Activity.ClearTask();
                });
            }
            catch (Exception) { }
            IsRunning = false;
            looper.Quit();
            mainThread?.Join(TimeSpan.FromSeconds(5));
            looper = null;
            Console.SetOut(consoleOut);
            Console.SetError(consoleError);
        }

        string Dispatch(string command)
        {
            int sp = command.IndexOf(' ');
            string verb = sp < 0 ? command : command.Substring(0, sp);
            string rest = sp < 0 ? "" : command.Substring(sp + 1).Trim();
            switch (verb)
            {
                case "screen": return null;
                case "tap": return Tap(rest);
                case "type":
                    {
                        int s = rest.IndexOf(' ');
                        return Type(s < 0 ? rest : rest.Substring(0, s), s < 0 ? "" : rest.Substring(s + 1));
                    }
                case "back": return Back();
                case "enter": return Enter(rest);
                case "swipe": return Swipe(rest);
                case "drag": return Drag(rest);
                case "push":
                    return ((Plugin.CrossShovePlugin.ShovePluginImplementation)Plugin.CrossShovePlugin.CrossShovePlugin.Current).DeliverPush(rest)
                        ? null : "(push not delivered: the app has not registered for push)";
                case "photo":
                    if (!File.Exists(rest)) return "(no such file: " + rest + ")";
                    Plugin.Media.CrossMedia.NextPhotoPath = Path.GetFullPath(rest);
                    return "(the next photo the app asks for is " + rest + ")";
                case "intent":
                    {
                        var from = (Context)Activity.Top ?? Android.App.Application.Context;
                        from.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(rest)));
                        return null;
                    }
                case "home":
                    if (Activity.Top == null) return "(no activity is running)";
                    Activity.Top.PressHome();
                    return "(the app is in the background)";
                case "open":
                    if (Activity.Top == null) return "(no activity is running)";
                    Activity.Top.ReturnFromRecents();
                    return null;
                case "scroll":
                    {
                        var sv = FindScrollView(ScreenReader.VisiblePages().LastOrDefault());
                        if (sv == null) return "(nothing to scroll)";
                        ((IScrollViewController)sv).SetScrolledPosition(sv.ScrollX, sv.ScrollY + 400);
                        return null;
                    }
                case "notification":
                    return NotificationManager.Open(int.TryParse(rest, out var nid) ? nid : (int?)null) ? null : "(no such notification is showing)";
                default:
                    return "(unknown command: " + verb + "; commands: tap, type, enter, back, swipe, drag, screen, push, photo, intent, home, open, scroll, notification, quit)";
            }
        }

        static ScrollView FindScrollView(Element e)
        {
            if (e == null || e is ScrollView) return (ScrollView)e;
            foreach (var c in ((IElementController)e).LogicalChildren) { var s = FindScrollView(c); if (s != null) return s; }
            return null;
        }

        string Tap(string target)
        {
            if (dialogs.Count > 0)
            {
                var dialog = dialogs.Last();
                var choice = Choices(dialog).FirstOrDefault(c => string.Equals(c, target, StringComparison.OrdinalIgnoreCase))
                          ?? Choices(dialog).FirstOrDefault(c => c.IndexOf(target, StringComparison.OrdinalIgnoreCase) >= 0);
                if (choice == null) return "(a dialog is showing; choose one of: " + string.Join(", ", Choices(dialog)) + ")";
                Close(dialog, choice);
                return null;
            }
            var reader = ScreenReader.Read(this);
            var hit = reader.Find(target);
            if (hit == null) return "(nothing to tap matches \"" + target + "\")";
            if (!hit.Enabled) return "(" + hit.Describe() + " is disabled)";
            hit.Act();
            return null;
        }

        string Swipe(string target)
        {
            var hit = ScreenReader.Read(this).FindSwipe(target);
            if (hit == null) return "(no swipeable row matches \"" + target + "\")";
            hit.Act();
            return null;
        }

        string Drag(string rest)
        {
            var ends = rest.Split(new[] { " to " }, 2, StringSplitOptions.None);
            var reader = ScreenReader.Read(this);
            var from = reader.FindDrag(ends[0]);
            var to = ends.Length < 2 ? default : reader.FindDrag(ends[1]);
            if (from.List == null || to.List != from.List) return "(no rows in drag mode match \"" + rest + "\")";
            var items = from.List.DataSource.DisplayItems.ToList();
            from.List.DragDropController.MoveItem(items.IndexOf(from.Item), items.IndexOf(to.Item));
            return null;
        }

        // The keyboard's return key in an entry (Entry.Completed).
        string Enter(string name)
        {
            var field = ScreenReader.Read(this).FindField(name);
            if (field?.Enter == null) return "(no entry named \"" + name + "\")";
            field.Enter();
            return null;
        }

        string Type(string name, string text)
        {
            var reader = ScreenReader.Read(this);
            var field = reader.FindField(name);
            if (field == null) return "(no text field named \"" + name + "\")";
            field.Set(text);
            return null;
        }

        string Back()
        {
            if (dialogs.Count > 0)
            {
                var dialog = dialogs.Last();
                Close(dialog, dialog is ActionSheetArguments sheet ? sheet.Cancel : null);
                return null;
            }
            var top = Activity.Top;
            if (top == null) return "(no activity is running)";
            top.PressBack();
            return null;
        }

        internal IReadOnlyList<object> Dialogs => dialogs;

        internal static IEnumerable<string> Choices(object dialog)
        {
            if (dialog is AlertArguments a)
            {
                if (a.Accept != null) yield return a.Accept;
                if (a.Cancel != null) yield return a.Cancel;
            }
            else if (dialog is ActionSheetArguments s)
            {
                if (s.Destruction != null) yield return s.Destruction;
                foreach (var b in s.Buttons ?? Enumerable.Empty<string>()) if (b != null) yield return b;
                if (s.Cancel != null) yield return s.Cancel;
            }
        }

        void Close(object dialog, string choice)
        {
            dialogs.Remove(dialog);
            if (dialog is AlertArguments a) a.SetResult(choice != null && choice == a.Accept);
            else if (dialog is ActionSheetArguments s) s.SetResult(choice);
        }

        /// <summary>Every 50 ms on the main loop: pages that came on screen get OnAppearing (and those that left,
        /// OnDisappearing), as the Android renderers do; every page is marked as shown by the platform.</summary>
        void Frame()
        {
            if (looper == null) return;
            var now = ScreenReader.VisiblePages();
            if (!now.SequenceEqual(visiblePages) || ScreenReader.AllPages().Any(p => !p.IsPlatformEnabled))
            {
                looper.Post(() =>
                {
                    foreach (var p in ScreenReader.AllPages()) p.IsPlatformEnabled = true;
                    var current = ScreenReader.VisiblePages();
                    foreach (var gone in visiblePages.Where(p => !current.Contains(p)).Reverse()) gone.SendDisappearing();
                    foreach (var come in current.Where(p => !visiblePages.Contains(p))) come.SendAppearing();
                    visiblePages = current;
                });
            }
            looper.PostDelayed(Frame, 50, true);
        }

        void RunOnMain(Action action)
        {
            if (looper == null) throw new InvalidOperationException("the host is not running");
            if (looper.IsCurrentThread) { action(); return; }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                looper.Post(() => { try { action(); } catch (Exception e) { error = e; } finally { done.Set(); } });
                if (!done.Wait(MaxWait)) throw new TimeoutException("the main thread is busy");
            }
            if (error != null) throw new InvalidOperationException(error.Message, error);
        }

        /// <summary>Waits until the main loop has been quiet for Quiet (and no progress spinner is up), then reads the screen.</summary>
        string Settle()
        {
            var start = DateTime.UtcNow;
            while (IsRunning && looper != null && DateTime.UtcNow - start < MaxWait)
            {
                Thread.Sleep(50);
                if (looper == null || looper.HasDueWork) continue;
                if (DateTime.UtcNow - looper.LastWorkUtc < Quiet) continue;
                if (AndroidHUD.AndHUD.Shared.IsShowing) continue;
                break;
            }
            if (!IsRunning || looper == null) return "(the app has ended)";
            string text = null;
            RunOnMain(() => text = ScreenReader.Read(this).Text(commandStartUtc));
            var events = logcat.TakeEvents();
            return events.Count == 0 ? text : text + "\n" + string.Join("\n", events.ConvertAll(e => "*** " + e));
        }
    }
}
