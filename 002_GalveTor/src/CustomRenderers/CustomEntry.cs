/*
 * Entry subclass exposing two bindable properties, BackgroundColour (default white) and HasBorder
 * (default true). This class only stores their values; nothing here reads them to change how the
 * entry looks.
 */
using Xamarin.Forms;

namespace GalveTor.CustomRenderers
{
    public class CustomEntry : Entry
    {
        public Color BackgroundColour
        {
            get { return (Color)GetValue(BackgroundColourProperty); }
            set { SetValue(BackgroundColourProperty, value); }
        }
        public static readonly BindableProperty BackgroundColourProperty = BindableProperty.Create("BackgroundColour", typeof(Color), typeof(CustomEntry), Color.White);

        public bool HasBorder
        {
            get { return (bool)GetValue(HasBorderProperty); }
            set { SetValue(HasBorderProperty, value); }
        }
        public static readonly BindableProperty HasBorderProperty = BindableProperty.Create("HasBorder", typeof(bool), typeof(CustomEntry), true);


    }
}
