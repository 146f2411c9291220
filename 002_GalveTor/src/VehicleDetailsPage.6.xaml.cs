/*
 * Loads the page's layout from VehicleDetailsPage.xaml on construction.
 */
namespace GalveTor
{
	[Xamarin.Forms.Xaml.XamlFilePath("VehicleDetailsPage.xaml")]
	public partial class VehicleDetailsPage : BaseContentPage
	{
		public VehicleDetailsPage()
		{
			// Named XAML elements stay unset until this runs.
			this.InitializeComponent();
		}
	}
}
