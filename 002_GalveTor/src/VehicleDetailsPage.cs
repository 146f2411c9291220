/*
 * Opens the login-or-register popup via DisplayLoginAndRegisterPopup and closes the topmost popup
 * through the shared popup navigation stack.
 */
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;

namespace GalveTor
{
	public partial class VehicleDetailsPage : BaseContentPage
	{
		private void ShowLoginAndRegisterPopup(bool option)
		{
			DisplayLoginAndRegisterPopup(option);
		}

		/// <summary>
		/// Passing true animates the removal; being static, it needs no page instance.
		/// </summary>
		internal static async Task ClosePopupAsync() => await PopupNavigation.Instance.PopAsync(true);
	}
}
