/*
 * Holds a registration string, garage and archive flags and a plate colour as bindable properties
 * for this layout's XAML markup to bind against, and the constructor loads that markup.
 * Registration, IsInGarage and IsInArchive bind two-way by default, so changes flow back to the
 * bound source. PlateColour binds one way and defaults to a fixed hex colour.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveTor.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageRegistrationPlate : StackLayout
    {
        public static readonly BindableProperty RegistrationProperty = BindableProperty.Create("Registration", typeof(string), typeof(PageRegistrationPlate), "", BindingMode.TwoWay);
        public static readonly BindableProperty IsInGarageProperty = BindableProperty.Create("IsInGarage", typeof(bool), typeof(PageRegistrationPlate), false, BindingMode.TwoWay);
        public static readonly BindableProperty IsInArchiveProperty = BindableProperty.Create("IsInArchive", typeof(bool), typeof(PageRegistrationPlate), false, BindingMode.TwoWay);
        public static readonly BindableProperty PlateColourProperty = BindableProperty.Create("PlateColour", typeof(Color), typeof(RegistrationPlate), Color.FromHex("#11428F"), BindingMode.OneWay);


        public string Registration
        {
            // Only reads through this CLR property go through Utility.FormatUKNumberPlate. The
            // setter stores the raw string, and bindings read the stored value directly, so the
            // two can differ.
            get { return Utility.FormatUKNumberPlate((string)GetValue(RegistrationProperty)); }
            set { SetValue(RegistrationProperty, value); }
        }

        public bool IsInGarage
        {
            get { return (bool)GetValue(IsInGarageProperty); }
            set { SetValue(IsInGarageProperty, value); }
        }

        public bool IsInArchive
        {
            get { return (bool)GetValue(IsInArchiveProperty); }
            set { SetValue(IsInArchiveProperty, value); }
        }

        public Color PlateColour
        {
            get { return (Color)GetValue(PlateColourProperty); }
            set { SetValue(PlateColourProperty, value); }
        }

        public PageRegistrationPlate()
        {
            // Builds the child elements declared in the compiled XAML, so named children exist
            // only after this call.
            InitializeComponent();
        }
    }
}
