/*
 * Styles the native text field of each CustomEntry, registered by the assembly attribute, with
 * black text and a background from the element's BackgroundColour: a rounded shape with a grey
 * outline when HasBorder is set, otherwise a flat fill.
 */
using Android.Content;
using Android.Graphics.Drawables;
using GalveTor.CustomRenderers;
using GalveTor.Droid.CustomRenderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;


[assembly: ExportRenderer(typeof(CustomEntry), typeof(CustomEntryRenderer))]
namespace GalveTor.Droid.CustomRenderers
{
    public class CustomEntryRenderer : EntryRenderer
    {
        public CustomEntryRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                // The attribute maps this renderer to CustomEntry, so Element is expected to be
                // one; the cast throws on any other Entry.
                CustomEntry entry = (CustomEntry)Element;
                Control.SetTextColor(Android.Graphics.Color.Black);

                if (entry.HasBorder)
                {
                    GradientDrawable gd = new GradientDrawable();
                    gd.SetColor(entry.BackgroundColour.ToAndroid());
                    gd.SetCornerRadius(10f);
                    gd.SetStroke(2, Color.FromHex("cdcdcd").ToAndroid());
                    Control.SetBackground(gd);
                }
                else
                {
                    Control.SetBackgroundColor(entry.BackgroundColour.ToAndroid());
                }
            }
        }
    }
}
