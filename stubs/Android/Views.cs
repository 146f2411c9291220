// Stand-in for Android.Util, Android.Views, Android.Widget, Android.Graphics(.Drawables), Android.Net and
// Android.Provider: the members the Android head calls. A Toast is printed.
using System;
using Android.Content;

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; }
        public float ScaledDensity { get; set; }
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }

        public void SetTo(DisplayMetrics o) { Density = o.Density; ScaledDensity = o.ScaledDensity; WidthPixels = o.WidthPixels; HeightPixels = o.HeightPixels; }

        /// <summary>The screen this stand-in plays: 1080 x 2340 pixels at density 2.75.</summary>
        internal static DisplayMetrics Device() => new DisplayMetrics { Density = 2.75f, ScaledDensity = 2.75f, WidthPixels = 1080, HeightPixels = 2340 };
    }
}

namespace Android.Views
{
    public interface IMenu { }

    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }

    public class Display : Java.Lang.Object
    {
        /// <summary>
        /// Both calls fill in the same fixed 1080 x 2340 screen; on Android, GetMetrics leaves out
        /// system decorations and can report less than GetRealMetrics.
        /// </summary>
        public void GetRealMetrics(Android.Util.DisplayMetrics outMetrics) => outMetrics.SetTo(Android.Util.DisplayMetrics.Device());
        public void GetMetrics(Android.Util.DisplayMetrics outMetrics) => outMetrics.SetTo(Android.Util.DisplayMetrics.Device());
    }

    [Flags]
    public enum WindowManagerFlags { KeepScreenOn = 0x80 }

    public class Window : Java.Lang.Object
    {
        public WindowManagerFlags Flags { get; private set; }
        public void AddFlags(WindowManagerFlags flags) => Flags |= flags;
        public void ClearFlags(WindowManagerFlags flags) => Flags &= ~flags;
    }

    public class View : Java.Lang.Object
    {
        public View(Context context) { Context = context; }
        public Context Context { get; }
        public Android.Graphics.Drawables.Drawable Background { get; private set; }
        public void SetBackground(Android.Graphics.Drawables.Drawable background) => Background = background;
        public void SetBackgroundColor(Android.Graphics.Color color) => Background = new Android.Graphics.Drawables.ColorDrawable(color);
    }
}

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast : Java.Lang.Object
    {
        /// <summary>The last toast shown and when; the host shows it on the next screens.</summary>
        public static string LastShown { get; private set; }
        public static DateTime LastShownUtc { get; private set; }

        readonly string text;
        Toast(string text) { this.text = text; }

        /// <summary>
        /// The context and duration are ignored, and nothing is drawn: Show only records the text
        /// and prints it, where Android would display a toast for a set time.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show()
        {
            LastShown = text;
            LastShownUtc = DateTime.UtcNow;
            Console.WriteLine("[toast] " + text);
        }
    }

    public class TextView : Android.Views.View
    {
        public TextView(Context context) : base(context) { }
        public Android.Graphics.Color CurrentTextColor { get; private set; }
        public void SetTextColor(Android.Graphics.Color color) => CurrentTextColor = color;
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        readonly int argb;
        public Color(int argb) { this.argb = argb; }
        public Color(int r, int g, int b, int a) { argb = (a << 24) | (r << 16) | (g << 8) | b; }
        public static Color Black => new Color(unchecked((int)0xFF000000));
        public static implicit operator int(Color c) => c.argb;
        public override string ToString() => "#" + argb.ToString("X8");
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object { }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) { Color = color; }
        public Color Color { get; }
    }

    public class GradientDrawable : Drawable
    {
        public int Color { get; private set; }
        public float CornerRadius { get; private set; }
        public int StrokeWidth { get; private set; }
        public int StrokeColor { get; private set; }
        public void SetColor(int argb) => Color = argb;
        public void SetCornerRadius(float radius) => CornerRadius = radius;
        public void SetStroke(int width, int color) { StrokeWidth = width; StrokeColor = color; }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string value;
        Uri(string value) { this.value = value; }
        public static Uri Parse(string uriString) => new Uri(uriString);
        public override string ToString() => value;
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
        public const string ActionManageApplicationsSettings = "android.settings.MANAGE_APPLICATIONS_SETTINGS";
        public const string ActionRequestIgnoreBatteryOptimizations = "android.settings.REQUEST_IGNORE_BATTERY_OPTIMIZATIONS";
    }
}
