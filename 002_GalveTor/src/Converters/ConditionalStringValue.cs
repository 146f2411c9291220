/*
 * Lets XAML declare this converter inline as a markup extension, with Default filled from element
 * content.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;

namespace GalveTor.Converters
{
    [ContentProperty("Default")]
    public partial class ConditionalStringValue : IValueConverter, IMarkupExtension
    {
    /// <summary>
    /// Returning the instance itself makes the markup extension supply this object as the
    /// converter.
    /// </summary>
    public object ProvideValue(IServiceProvider serviceProvider)
    {
        return this;
    }
    }
}
