/*
 * Declares, under GalveTor.Shared, a stacked-layout progress bar with its own direction enum and
 * bindable properties for progress, colour, text, direction and font. Only Progress has a change
 * callback, which copies each new value into the public Level field. Because the enum and class
 * are separate types from those in GalveTor, the two cannot be swapped.
 */
using System;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace GalveTor.Shared
{
    /// <summary>
    /// TopToBottom is the enum's zero value and so the default for ProgressDirection.
    /// </summary>
    public enum ProgressBarDirection
    {
        TopToBottom,
        BottomToTop
    }

    public partial class ProgressBar : StackLayout
    {
        /// <summary>
        /// Names are string literals, so renaming a property means editing the literal by hand to
        /// keep XAML bindings matching.
        /// </summary>
        public static readonly BindableProperty ProgressProperty =
        BindableProperty.Create(
            propertyName: "Progress",
            returnType: typeof(double),
            declaringType: typeof(ProgressBar),
            propertyChanged: OnProgressBarProgressChanged);

        public static readonly BindableProperty ProgressColorProperty =
            BindableProperty.Create(propertyName: "ProgressColor", returnType: typeof(Color), declaringType: typeof(ProgressBar));

        public static readonly BindableProperty ProgressTextProperty =
            BindableProperty.Create(propertyName: "ProgressText", returnType: typeof(String), declaringType: typeof(ProgressBar));

        public static readonly BindableProperty ProgressDirectionProperty =
            BindableProperty.Create(
                propertyName: "ProgressDirection",
                returnType: typeof(ProgressBarDirection),
                declaringType: typeof(ProgressBar)
                );

        /// <summary>
        /// Without a defaultValue, the size starts at 0.
        /// </summary>
        public static readonly BindableProperty ProgressFontSizeProperty =
            BindableProperty.Create(
                propertyName: "ProgressFontSize",
                returnType: typeof(int),
                declaringType: typeof(ProgressBar)
                );

        public static readonly BindableProperty ProgressFontColorProperty =
            BindableProperty.Create(propertyName: "ProgressFontColor", returnType: typeof(Color), declaringType: typeof(ProgressBar));

        public static readonly BindableProperty ProgressFontAttributesProperty =
            BindableProperty.Create(propertyName: "ProgressFontAttributes", returnType: typeof(FontAttributes), declaringType: typeof(ProgressBar));

        /// <summary>
        /// Mirror of Progress, set by the change callback; writing it directly does not update
        /// Progress.
        /// </summary>
        public double Level;

        /// <summary>
        /// Runs only on actual value changes of ProgressProperty, so the casts to ProgressBar and
        /// double hold; Progress = 0.75 sets Level to 0.75.
        /// </summary>
        static void OnProgressBarProgressChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((ProgressBar)bindable).Level = (double)newValue;
        }
    }
}
