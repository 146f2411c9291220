/*
 * Gives each CustomEntry-style CustomEditor black text on its native view, once the base renderer
 * has built it, through the assembly-level renderer registration; everything else keeps the base
 * renderer's handling.
 */
using Android.Content;
using GalveTor.CustomRenderers;
using GalveTor.Droid.CustomRenderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(CustomEditor), typeof(CustomEditorRenderer))]
namespace GalveTor.Droid.CustomRenderers
{
    public class CustomEditorRenderer : EditorRenderer
    {
        public CustomEditorRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                Control.SetTextColor(Android.Graphics.Color.Black);
            }
        }
    }
}
