/*
 * Loads the popup's XAML layout, then makes the popup its own binding source.
 */
using Xamarin.Forms;

namespace GalveTor.Popups
{
	public partial class SettingsHelpPopup : BasePopup
	{
		public SettingsHelpPopup()
		{
			InitializeComponent();
			BindingContext = this;
		}
	}
}
