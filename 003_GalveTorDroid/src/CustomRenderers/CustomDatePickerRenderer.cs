/*
 * Restyles every Xamarin.Forms DatePicker in the app, through the assembly-level renderer
 * registration: once the base renderer has built the native view, it gets black text and a white
 * rounded background with a thin grey outline.
 */
using Android.Content;
using Android.Graphics.Drawables;
using GalveTor.Droid.CustomRenderers;


using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(DatePicker), typeof(CustomDatePickerRenderer))]
namespace GalveTor.Droid.CustomRenderers
{
    public class CustomDatePickerRenderer : DatePickerRenderer
    {
        public CustomDatePickerRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<DatePicker> e)
        {
            base.OnElementChanged(e);

            // The base call creates the native view, so styling has to follow it; the null check
            // skips the case where no view exists.
            if (Control != null)
            {
                Control.SetTextColor(Android.Graphics.Color.Black);

                GradientDrawable gd = new GradientDrawable();
                gd.SetColor(Color.White.ToAndroid());
                gd.SetCornerRadius(10f);
                // Radius and stroke width are in pixels.
                gd.SetStroke(2, Color.FromHex("cdcdcd").ToAndroid());
                Control.SetBackground(gd);
            }
        }
    }
}
