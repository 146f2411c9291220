/*
 * Defines a stacked-layout progress bar whose settings (progress, colour, text, direction and
 * font) are Xamarin.Forms bindable properties, so XAML bindings and code share one value store.
 * The CLR properties are thin GetValue/SetValue wrappers over those fields. Only Progress has a
 * change callback: when a new value is set, the static handler copies it into the public Level
 * field, so Level follows Progress but never the reverse.
 */
using System;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace GalveTor
{
    /// <summary>
    /// Fill direction for the bar; TopToBottom is the zero value, so it is what ProgressDirection
    /// holds until set.
    /// </summary>
    public enum ProgressBarDirection
    {
        TopToBottom,
        BottomToTop
    }

    public partial class ProgressBar : StackLayout
    {
        #region fields
        #region bindableproperty
        /// <summary>
        /// Registered with a change callback so Level tracks it; with no defaultValue the default
        /// is 0.0, matching Level's initial value, so the two agree before the first set.
        /// </summary>
        public static readonly BindableProperty ProgressProperty = BindableProperty.Create(nameof(Progress), typeof(double), typeof(ProgressBar), propertyChanged: OnProgressBarProgressChanged);
        public static readonly BindableProperty ProgressColorProperty = BindableProperty.Create(nameof(ProgressColor), typeof(Color), typeof(ProgressBar));
        public static readonly BindableProperty ProgressTextProperty = BindableProperty.Create(nameof(ProgressText), typeof(string), typeof(ProgressBar));
        public static readonly BindableProperty ProgressDirectionProperty = BindableProperty.Create(nameof(ProgressDirection), typeof(ProgressBarDirection), typeof(ProgressBar));
        /// <summary>
        /// No defaultValue is given, so the font size starts at 0 until XAML or code sets it.
        /// </summary>
        public static readonly BindableProperty ProgressFontSizeProperty = BindableProperty.Create(nameof(ProgressFontSize), typeof(int), typeof(ProgressBar));
        public static readonly BindableProperty ProgressFontColorProperty = BindableProperty.Create(nameof(ProgressFontColor), typeof(Color), typeof(ProgressBar));
        public static readonly BindableProperty ProgressFontAttributesProperty = BindableProperty.Create(nameof(ProgressFontAttributes), typeof(FontAttributes), typeof(ProgressBar));
        #endregion

        /// <summary>
        /// Written only by OnProgressBarProgressChanged; assigning Level directly leaves Progress
        /// unchanged.
        /// </summary>
        public double Level;
        #endregion

        /// <summary>
        /// Setting Progress to its current value raises no change callback, so Level is updated
        /// only on real changes.
        /// </summary>
        public double Progress { get => (double)GetValue(ProgressProperty); set => SetValue(ProgressProperty, value); }
        public Color ProgressColor { get => (Color)GetValue(ProgressColorProperty); set => SetValue(ProgressColorProperty, value); }
        public string ProgressText { get => (string)GetValue(ProgressTextProperty); set => SetValue(ProgressTextProperty, value); }
        public ProgressBarDirection ProgressDirection { get => (ProgressBarDirection)GetValue(ProgressDirectionProperty); set => SetValue(ProgressDirectionProperty, value); }
        public int ProgressFontSize { get => (int)GetValue(ProgressFontSizeProperty); set => SetValue(ProgressFontSizeProperty, value); }
        public Color ProgressFontColor { get => (Color)GetValue(ProgressFontColorProperty); set => SetValue(ProgressFontColorProperty, value); }
        public FontAttributes ProgressFontAttributes { get => (FontAttributes)GetValue(ProgressFontAttributesProperty); set => SetValue(ProgressFontAttributesProperty, value); }

        /// <summary>
        /// The cast to ProgressBar holds because this callback is attached only to ProgressProperty
        /// of this type; newValue arrives boxed as a double. Example: Progress = 0.4 sets Level to
        /// 0.4.
        /// </summary>
        static void OnProgressBarProgressChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((ProgressBar)bindable).Level = (double)newValue;
        }
    }
}
