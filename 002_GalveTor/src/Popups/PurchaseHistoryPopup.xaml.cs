/*
 * Shows a titled message popup whose options open the platform's purchase or subscription
 * management page and then remove the popup. Callers can await PopupClosedTask, which completes
 * with ReturnValue when the popup disappears. The task source is created in OnAppearing, so the
 * task exists only after the popup has appeared.
 */
using System;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Windows.Input;

using Rg.Plugins.Popup.Services;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveTor.Popups
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PurchaseHistoryPopup : BasePopup
	{
		#region - Constructor and Property Change -

		private string _AlertTitle = "GalveTor";
		private string _AlertMessage = "";

		public bool ReturnValue = false;
		private TaskCompletionSource<bool> _taskCompletionSource;

		#region - Public Properties -

		public Task<bool> PopupClosedTask => _taskCompletionSource.Task;

		public ICommand OptionsCommand { get; protected set; }

		public string AlertTitle
		{
			get
			{
				return _AlertTitle;
			}
			set
			{
				SetField(ref _AlertTitle, value);
			}
		}

		public string AlertMessage
		{
			get
			{
				return _AlertMessage;
			}
			set
			{
				SetField(ref _AlertMessage, value);
			}
		}

		#endregion

		public PurchaseHistoryPopup(string alertTitle, string alertMessage)
		{
			AlertTitle = alertTitle;
			AlertMessage = alertMessage;

			// The XAML supplies an OptionsType as the command parameter.
			OptionsCommand = new Command<OptionsType>(async (OptionsType option) => await OptionsCommandAsync(option));

			InitializeComponent();

			BindingContext = this;
		}

		#endregion

		#region - Command Handlers -

		async Task OptionsCommandAsync(OptionsType option)
		{
			switch (option)
			{
				case OptionsType.Purchases:
					// Android opens the Google pages, and every other platform opens the Apple
					// pages.
					if (Device.RuntimePlatform.Equals(Device.Android))
					{
						await Utility.ViewURL("https://pay.google.com", false);
					}
					else
					{
						await Utility.ViewURL("https://finance-app.itunes.apple.com/purchases", false);
					}
					break;
				case OptionsType.Subscriptions:
					if (Device.RuntimePlatform.Equals(Device.Android))
					{
						await Utility.ViewURL("https://play.google.com/store/account/subscriptions", false);
					}
					else
					{
						await Utility.ViewURL(" https://finance-app.itunes.apple.com/subscriptions", false);
					}
					break;
			}

			// The popup is popped after any option, including a value the switch doesn't match.
			await PopupNavigation.Instance.PopAsync();
		}

		#endregion

		#region - Overrides -

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Each appearance gets a fresh source, so every showing completes its own task.
			_taskCompletionSource = new TaskCompletionSource<bool>();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			// This completes with ReturnValue, which stays false unless a caller sets the public
			// field.
			_taskCompletionSource.SetResult(ReturnValue);
		}

		protected override bool OnBackgroundClicked()
		{
			// Returning false keeps the popup open when the backdrop is tapped.
			return false;
		}

		#endregion
	}
}
