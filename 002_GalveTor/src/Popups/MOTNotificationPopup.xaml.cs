/*
 * Shows an MOT notification message about one vehicle and lets the user jump to that vehicle's
 * details. The message and vehicle are stored in bindable properties before the XAML is loaded,
 * and the popup then binds to itself. When it appears, it asks the current page's hub to dismiss
 * the spinner. The details button shows a spinner, returns to the home page, searches for the
 * vehicle's registration and closes the popup.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PubSub;

namespace GalveTor.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MOTNotificationPopup : BasePopup
    {
        VelmeVikModel _Vdm;
        public VelmeVikModel Vdm
        {
            get => _Vdm;
            set => SetField(ref _Vdm, value);
        }

        string _NotificationMessage;
        public string NotificationMessage
        {
            get => _NotificationMessage;
            set => SetField(ref _NotificationMessage, value);
        }

        private readonly Hub hub = Hub.Default;

        public MOTNotificationPopup(string _message, NotificationTypeEnum _type, VelmeVikModel _vdm)
        {
            Vdm = _vdm;
            NotificationMessage = _message;
            InitializeComponent();
            BindingContext = this;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            GalveTorApp.GetCurrentPage().hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner, "", -1));
        }

        async void HandleViewDetailsClicked(System.Object sender, System.EventArgs e)
        {
            // The button is disabled first, so a second tap cannot start another navigation and
            // search while this one is awaited.
            ViewVehicleDetailsButton.IsEnabled = false;
            Device.BeginInvokeOnMainThread(() => hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displaySpinner, "Loading vehicle...", -1))); ;
            await Task.Delay(250);
            await GalveTorApp.PopToHomePage();
            GalveTorApp.homePage.UnformattedVehicleReg = Vdm.VehicleDetails.Registration;
            GalveTorApp.homePage.SearchButtonClicked(null, null, true);

            OnClose(null, null);
        }

        double _PopupWidthCustom;
        public double PopupWidthCustom
        {
            get
            {
                // This is computed on every read as 85 percent of the main page width; for
                // example, a width of 400 gives 340.
                return Application.Current.MainPage.Width / 100 * 85;
            }
            set
            {
                SetField(ref _PopupWidthCustom, value);
            }
        }
    }
}
