/*
 * Shows the result of a number-plate scan in a popup, built from a vehicle model, an image path
 * and the user's premium and login state passed in by the home page. The popup binds to itself, so
 * its properties feed the XAML directly, and the stolen-vehicle flags are set only after binding.
 * Buttons send control back to the home page, either to rescan or to load the full vehicle
 * details. On close, the popup clears the home page's registration and drops its reference to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalveTor.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Application = Xamarin.Forms.Application;

namespace GalveTor.Popups
{
    public partial class ANPRPopup : BasePopup
    {
        /// <summary>
        /// Shared PubSub hub, used here only to publish the loading spinner event.
        /// </summary>
        private readonly PubSub.Hub hub = PubSub.Hub.Default;


        private bool IsPremium;
        private bool IsLoggedIn;

        private HomePage homePage;

        private VelmeVikModel _Vdm;
        public VelmeVikModel Vdm
        {
            get => _Vdm;
            set => SetField(ref _Vdm, value);
        }

        private string _ImagePath;
        public string ImagePath
        {
            get => _ImagePath;
            set => SetField(ref _ImagePath, value);
        }

        private bool _DisplayMotTaxDetails;
        public bool DisplayMotTaxDetails
        {
            // Computed from the model on every read, so the setter's stored value never reaches
            // the binding.
            get => !Vdm.VehicleDetails.Make.Equals(Constants.VEHICLE_NOT_FOUND);
            set => SetField(ref _DisplayMotTaxDetails, value);
        }

        private bool _IsRecordedStolen;
        public bool IsRecordedStolen
        {
            get => _IsRecordedStolen;
            set => SetField(ref _IsRecordedStolen, value);
        }

        private bool _IsNotRecordedStolen;
        public bool IsNotRecordedStolen
        {
            get => _IsNotRecordedStolen;
            set => SetField(ref _IsNotRecordedStolen, value);
        }

        private bool _NoStolenData;
        public bool NoStolenData
        {
            // True only when a premium, logged-in user has no police data, so neither the stolen
            // nor the not-stolen message can be shown.
            get => Vdm.Police == null && IsPremium && IsLoggedIn; //dont show not recorded stolen if its not data.
            set => SetField(ref _NoStolenData, value);
        }

        private double _PopupWidthCustom;
        public double PopupWidthCustom
        {
            get
            {
                var screenWidth = Application.Current.MainPage.Width;

                // A 400-unit-wide page gives 400 / 100 * 85 = 340.
                return screenWidth / 100 * 85; // use 85% of screen
            }
            set => SetField(ref _PopupWidthCustom, value);
        }

        private double _ImageHeight;
        public double ImageHeight
        {
            get
            {
                var screenHeight = Application.Current.MainPage.Height;

                // An 800-unit-tall page gives 800 / 100 * 40 = 320 for the image.
                return screenHeight / 100 * 40; //40% of screen
            }
            set => SetField(ref _ImageHeight, value);
        }

        public ANPRPopup(HomePage _homePage, VelmeVikModel _vdm, string _imagePath, bool _isPremium, bool _isLoggedIn)
        {
            Vdm = _vdm;

            homePage = _homePage;

            ImagePath = _imagePath;

            IsPremium = _isPremium;
            IsLoggedIn = _isLoggedIn;

            InitializeComponent();

            BindingContext = this;

            // Unless all three conditions hold, both stolen flags stay false and neither message
            // appears.
            if (IsPremium && IsLoggedIn && Vdm.Police != null)
            {
                //check for a stolen record flag
                if (Vdm.Police.IsStolen)
                {
                    IsRecordedStolen = true;
                    // Starts the flashing only once the stolen frame exists, because
                    // InitializeComponent has already run.
                    AnimateStolenText();
                }
                else
                {
                    IsNotRecordedStolen = true;
                }
            }
        }


        protected override bool OnBackgroundClicked()
        {
            // Returning false keeps the popup open when the user taps outside it, so it closes
            // only through OnClose.
            return false;
        }

        public override void OnClose(object sender, EventArgs e)
        {
            base.OnClose(sender, e);

            // These calls must come after the base pop, and homePage is null afterwards, so any
            // handler that calls OnClose must use homePage before that call.
            homePage.ClearVehicleReg();
            homePage = null;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Stops the looping animation, because its repeat callback otherwise keeps it running.
            DisableAnimateStolenText();
        }


        private void AnimateStolenText()
        {
            // Fades the frame from opacity 1 to 0 over 1000 ms, with a 16 ms tick. On finish it
            // resets the opacity to 1, and because the repeat callback always returns true, it
            // loops until aborted by name.
            new Animation((v => StolenFrame.Opacity = v), 1.0, 0.0)
                .Commit(this, "StolenTextAnimation", 16, 1000, Easing.Linear, (v, c) => StolenFrame.Opacity = 1, () => true);
        }

        private void DisableAnimateStolenText()
        {
            this.AbortAnimation("StolenTextAnimation");
        }

        private async void HandleReLaunchANPR(object sender, EventArgs e)
        {
            // The button's CommandParameter must hold a boxed bool, or the cast throws.
            await homePage.ReLaunchANPR((bool)((Button)sender).CommandParameter); // check if hit previous button
        }

        private async void HandleViewDetailsClicked(object sender, EventArgs e)
        {
            //protect against double click
            ViewANPRButton.IsEnabled = false;

            // Only a successful lookup leads to the details screen. Otherwise the not-found popup
            // is shown with the scanned registration.
            if (Vdm.Success)
            {
                //vehicle found

                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Duration -1 is passed with the spinner event, and the spinner is published
                    // on the main thread because it updates the UI.
                    hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displaySpinner, "Loading vehicle...", -1));
                });

                AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_ANPR_POPUP, new Dictionary<string, string>()
                {
                    { "Action", "View Details - Success" }
                });


                //issue with xamarin android wtih showing the next popup immediately as the transition has not finished yet from OnClose call.
                await Task.Delay(250);

                // Waits for the details to load before the popup closes below.
                await homePage.LoadANPRVehicleDetails();
            }
            else
            {
                AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_ANPR_POPUP, new Dictionary<string, string>()
                {
                    { "Action", "View Details - Not Found" }
                });

                homePage.ViewVehicleNotFoundPopup(Vdm.VehicleDetails.Registration);
            }

            // Runs after both branches and nulls homePage, so it must stay the last step. The
            // button is not re-enabled, because the popup is gone.
            OnClose(null, null); //close current popup
        }
    }
}
