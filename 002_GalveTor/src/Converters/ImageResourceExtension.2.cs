/*
 * XAML markup extension that turns its Source text into an image loaded from a resource embedded
 * in this type's assembly. Source is the default content property, and a null Source yields no
 * image.
 */
using System;
using System.Reflection;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveTor.Converters
{
    [ContentProperty("Source")]
    public class ImageResourceExtension : IMarkupExtension
    {
        public string Source { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Source == null)
                return null;

            var source = ImageSource.FromResource(Source, typeof(ImageResourceExtension).GetTypeInfo().Assembly);
            
            return source;
        }
    }
}
