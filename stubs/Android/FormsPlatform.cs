// Stand-in for Xamarin.Forms.Platform.Android (the Forms platform assembly of an Android app):
// Forms.Init (platform services on the main loop, system resources, device info), FormsAppCompatActivity
// (LoadApplication and the app lifecycle it drives), ExportRendererAttribute, the renderer base classes the
// head's custom renderers derive from, ColorExtensions and AppLinks. Nothing is drawn: the host prints pages.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using XColor = Xamarin.Forms.Color;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }
        static Looper looper;
        public static Context Context { get; private set; }

        public static void SetFlags(params string[] flags) => Device.SetFlags(flags);

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            if (IsInitialized && looper == Looper.MainLooper) return;
            looper = Looper.MainLooper;
            Device.PlatformServices = new AndroidPlatformServices(looper);
            Ticker.SetDefault(null);
            Device.Info = new AndroidDeviceInfo();
            // The idiom is always phone and the layout always left to right here, whereas
            // Xamarin.Forms on Android picks tablet from the screen size and follows the device's
            // layout direction.
            Device.SetIdiom(TargetIdiom.Phone);
            Device.SetFlowDirection(FlowDirection.LeftToRight);
            DependencyService.Register<ISystemResourcesProvider, ResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            IsInitialized = true;
        }

        /// <summary>
        /// A fixed 1080 by 2340 pixel screen at scale 2.75, which is about 392.7 by 850.9 units.
        /// Xamarin.Forms reads these metrics from the actual display.
        /// </summary>
        sealed class AndroidDeviceInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 2340);
            public override Size ScaledScreenSize => new Size(1080 / 2.75, 2340 / 2.75);
            public override double ScalingFactor => 2.75;
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>Device.PlatformServices for Android: main-thread work goes to the main Looper.</summary>
    internal sealed class AndroidPlatformServices : IPlatformServices
    {
        readonly Looper looper;
        public AndroidPlatformServices(Looper looper) { this.looper = looper; }

        public bool IsInvokeRequired => looper != null && !looper.IsCurrentThread;
        public string RuntimePlatform => Device.Android;
        /// <summary>
        /// Always light here, whereas Xamarin.Forms on Android reports dark when the system's night
        /// mode is on.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action)
        {
            if (looper != null) looper.Post(action); else action();
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            void Tick() { if (callback()) looper.PostDelayed(Tick, (long)interval.TotalMilliseconds, true); }
            looper.PostDelayed(Tick, (long)interval.TotalMilliseconds, true);
        }

        public Ticker CreateTicker() => new LooperTicker(looper);
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToArray();

        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        /// <summary>Android's default text sizes in dp.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }

        public XColor GetNamedColor(string name) => XColor.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new HttpClient())
            {
                var response = await client.GetAsync(uri, cancellationToken).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode) return null;
                return new MemoryStream(await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false));
            }
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStorage(Path.Combine(Context.DataDirectory, "files"));

        public void OpenUriAction(Uri uri) => global::Android.App.Application.Context.StartActivity(new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(uri.ToString())));

        public void QuitApplication() => global::Android.App.Activity.Top?.Finish();

        /// <summary>Nothing is drawn, so a view's own size is a fixed line: full width, 40 high.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(double.IsInfinity(widthConstraint) ? 100 : widthConstraint, 40));
    }

    /// <summary>Forms animations tick every 16 ms on the main loop.</summary>
    internal sealed class LooperTicker : Ticker
    {
        readonly Looper looper;
        bool enabled;
        public LooperTicker(Looper looper) { this.looper = looper; }

        protected override void EnableTimer()
        {
            if (enabled) return;
            enabled = true;
            var started = DateTime.UtcNow;
            void Tick()
            {
                if (!enabled) return;
                SendSignals((long)(DateTime.UtcNow - started).TotalMilliseconds);
                looper.PostDelayed(Tick, 16, true);
            }
            looper.PostDelayed(Tick, 16, true);
        }

        protected override void DisableTimer() => enabled = false;
    }

    internal sealed class FolderStorage : IIsolatedStorageFile
    {
        readonly string root;
        public FolderStorage(string root) { this.root = root; Directory.CreateDirectory(root); }
        string P(string path) => Path.Combine(root, path);
        public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(P(path)); return Task.CompletedTask; }
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(P(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(P(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(P(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(new FileStream(P(path), mode, access));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(P(path), mode, access, share));
    }

    internal sealed class ResourcesProvider : ISystemResourcesProvider
    {
        /// <summary>
        /// An empty dictionary here, whereas the Android platform fills it with the system text
        /// styles that the Device.Styles keys refer to.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    public class FormsAppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        public static int ToolbarResource { get; set; }
        public static int TabLayoutResource { get; set; }

        Application application;
        string lastState;

        protected void LoadApplication(Application application)
        {
            this.application = application ?? throw new ArgumentNullException(nameof(application));
            Xamarin.Forms.Application.SetCurrentApplication(application);
            CheckForAppLink(Intent);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (application != null && lastState == null) application.SendStart();
            else if (application != null && lastState == "stop") application.SendResume();
            lastState = "start";
        }

        protected override void OnStop()
        {
            base.OnStop();
            if (application != null) application.SendSleep();
            lastState = "stop";
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            CheckForAppLink(intent);
        }

        /// <summary>Back goes first to the top page (a modal page, else the main page: navigation pages pop);
        /// only when no page takes it does the activity finish.</summary>
        public override void OnBackPressed()
        {
            var root = application?.MainPage?.Navigation.ModalStack.LastOrDefault() ?? application?.MainPage;
            if (root != null && root.SendBackButtonPressed()) return;
            base.OnBackPressed();
        }

        void CheckForAppLink(Intent intent)
        {
            if (application == null || intent?.Action != Intent.ActionView || intent.Data == null) return;
            if (Uri.TryCreate(intent.Data.ToString(), UriKind.Absolute, out var uri)) application.SendOnAppLinkRequestReceived(uri);
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }
        void SetElement(VisualElement element);
    }

    public abstract class VisualElementRenderer<TElement> : global::Android.Views.View, IVisualElementRenderer where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context) { }
        public TElement Element { get; private set; }
        VisualElement IVisualElementRenderer.Element => Element;

        public void SetElement(VisualElement element)
        {
            var old = Element;
            Element = (TElement)element;
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : global::Android.Views.View
    {
        protected ViewRenderer(Context context) : base(context) { }
        public TNativeView Control { get; private set; }
        protected abstract TNativeView CreateNativeControl();
        protected void SetNativeControl(TNativeView control) => Control = control;

        protected override void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && Control == null) SetNativeControl(CreateNativeControl());
        }
    }

    public class EntryRenderer : ViewRenderer<Entry, global::Android.Widget.EditText>
    {
        public EntryRenderer(Context context) : base(context) { }
        protected override global::Android.Widget.EditText CreateNativeControl() => new global::Android.Widget.EditText(Context);
    }

    public class EditorRenderer : ViewRenderer<Editor, global::Android.Widget.EditText>
    {
        public EditorRenderer(Context context) : base(context) { }
        protected override global::Android.Widget.EditText CreateNativeControl() => new global::Android.Widget.EditText(Context);
    }

    public class DatePickerRenderer : ViewRenderer<DatePicker, global::Android.Widget.EditText>
    {
        public DatePickerRenderer(Context context) : base(context) { }
        protected override global::Android.Widget.EditText CreateNativeControl() => new global::Android.Widget.EditText(Context);
    }

    public static class Platform
    {
        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<VisualElement, IVisualElementRenderer> renderers =
            new System.Runtime.CompilerServices.ConditionalWeakTable<VisualElement, IVisualElementRenderer>();

        public static IVisualElementRenderer GetRenderer(VisualElement element) => renderers.TryGetValue(element, out var r) ? r : null;

        /// <summary>Creates the renderer registered with [ExportRenderer] for the element's type (or a base type), if any.</summary>
        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context)
        {
            var type = Registrar.Registered.GetHandlerTypeForObject(element);
            // An element type with no registered renderer gives null here, whereas Xamarin.Forms
            // falls back to a default renderer.
            if (type == null || !typeof(IVisualElementRenderer).IsAssignableFrom(type)) return null;
            var renderer = (IVisualElementRenderer)Activator.CreateInstance(type, context);
            renderers.Remove(element); renderers.Add(element, renderer);
            renderer.SetElement(element);
            return renderer;
        }
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this XColor self)
        {
            int C(double v) => (int)Math.Round(255 * Math.Max(0, Math.Min(1, v)));
            return new global::Android.Graphics.Color(C(self.R), C(self.G), C(self.B), C(self.A));
        }
    }
}

namespace Xamarin.Forms.Platform.Android.AppLinks
{
    public static class AndroidAppLinks
    {
        public static global::Android.App.Activity Activity { get; private set; }
        public static void Init(global::Android.App.Activity activity) => Activity = activity;
    }
}
