/*
 * A Grid-based control whose layout is compiled from XAML and which exposes one integer bindable
 * property, EmissionsGraphMarker.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveTor.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmissionsGraph : Grid
	{
        /// <summary>
        /// Two-way mode by default sends changes made on the control back to the bound source.
        /// </summary>
        public static readonly BindableProperty EmissionsGraphMarkerProperty = BindableProperty.Create(nameof(EmissionsGraphMarker), typeof(int), typeof(EmissionsGraph), null, BindingMode.TwoWay, null, null, null, null, null);
        public int EmissionsGraphMarker
        {
            get { return (int)GetValue(EmissionsGraphMarkerProperty); }
            set { SetValue(EmissionsGraphMarkerProperty, value); }
        }

        public EmissionsGraph()
        {
			// Builds the XAML-declared child elements.
			InitializeComponent();
        }
    }
}
