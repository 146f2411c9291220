/*
 * Markup extension whose resource name comes from Source, which XAML element content can also set.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveTor.Converters
{
    [ContentProperty("Source")]
    public partial class ImageResourceExtension : IMarkupExtension
    {
        #region fields
        public string Source { get; set; }
        #endregion
    }
}
