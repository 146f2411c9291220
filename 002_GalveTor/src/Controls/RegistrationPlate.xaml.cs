/*
 * A Xamarin.Forms layout control that holds a registration, a plate colour, make, model, year and
 * two flags as bindable properties, so callers can set or bind them. Each value lives in the
 * bindable property store, and the CLR wrappers only read and write it through GetValue and
 * SetValue. Only Registration changes on the way out: its getter formats the stored text on every
 * read.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveTor.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegistrationPlate : StackLayout
    {
        public RegistrationPlate()
        {
            // Loads the compiled XAML for this control and must run before any child element built
            // by the markup is used.
            InitializeComponent();
        }
        public string Registration
        {
            // Formatting happens only on read through this wrapper. A binding reads the stored raw
            // text, and the setter stores input as given. An unset value reaches the formatter as
            // an empty string.
            get { return Utility.FormatUKNumberPlate((string)GetValue(RegistrationProperty)); }
            set { SetValue(RegistrationProperty,value); }
        }
        /// <summary>
        /// Typed as string, not bool, and defaults to a single space.
        /// </summary>
        public string IsChecked
        {
            get { return (string)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }
        public Color PlateColour
        {
            get { return (Color)GetValue(PlateColourProperty); }
            set { SetValue(PlateColourProperty, value); }
        }
        public string Make
        {
            get { return (string)GetValue(MakeProperty); }
            set { SetValue(MakeProperty, value); }
        }
        public string Model
        {
            get { return (string)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }
        public string Year
        {
            get { return (string)GetValue(YearProperty); }
            set { SetValue(YearProperty, value); }
        }        
        public bool DisplayDetails
        { 
            get { return (bool)GetValue(DisplayDetailsProperty); }
            set { SetValue(DisplayDetailsProperty, value); }
        }
        /// <summary>
        /// Registration, IsChecked, Year and DisplayDetails bind two-way by default. Colour, make
        /// and model bind one-way.
        /// </summary>
        public static readonly BindableProperty RegistrationProperty = BindableProperty.Create(nameof(Registration), typeof(string), typeof(RegistrationPlate), "", defaultBindingMode: BindingMode.TwoWay);
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(string), typeof(RegistrationPlate), " ", defaultBindingMode: BindingMode.TwoWay);
        public static readonly BindableProperty PlateColourProperty = BindableProperty.Create(nameof(PlateColour), typeof(Color), typeof(RegistrationPlate), Color.FromHex("#11428F"), defaultBindingMode: BindingMode.OneWay);
        /// <summary>
        /// Make, Model and Year show these placeholder labels until a value is set.
        /// </summary>
        public static readonly BindableProperty MakeProperty = BindableProperty.Create(nameof(Make), typeof(string), typeof(RegistrationPlate), "MAKE", defaultBindingMode: BindingMode.OneWay);
        public static readonly BindableProperty ModelProperty = BindableProperty.Create(nameof(Model), typeof(string), typeof(RegistrationPlate), "MODEL", defaultBindingMode: BindingMode.OneWay);
        public static readonly BindableProperty YearProperty = BindableProperty.Create(nameof(Year), typeof(string), typeof(RegistrationPlate), "YEAR", defaultBindingMode: BindingMode.TwoWay);
        public static readonly BindableProperty DisplayDetailsProperty = BindableProperty.Create(nameof(DisplayDetails), typeof(bool), typeof(RegistrationPlate), false, defaultBindingMode: BindingMode.TwoWay);
    }

}
