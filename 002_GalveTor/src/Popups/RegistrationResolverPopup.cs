/*
 * Shows a popup listing candidate vehicle registrations, looks each one up when the popup appears,
 * and passes the chosen vehicle's details back to the home page. The constructor gives every
 * suggestion a placeholder model whose Make is the not-found message. OnAppearing replaces a
 * placeholder only when its search succeeds, publishing spinner events on the shared hub while it
 * works. A row whose Make no longer holds that message can be selected; this hands its model to
 * the home page and closes the popup. OnClose clears the home page reference so that a selection
 * still in progress stops early.
 */
using System;
using System.Collections.Generic;
using PubSub;
using GalveTor.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GalveTor.Popups
{
    public partial class RegistrationResolverPopup: BasePopup
    {
        private double _PopupWidth;
        public double PopupWidth
        {
            get
            {
                // Width is in raw pixels and is divided by density to get device-independent
                // units. For example, on a phone with width 1080 and density 3, the width is over
                // 750, so the result is 1080 / 3 / 100 * 75 = 270.
                DisplayInfo mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
                var width = mainDisplayInfo.Width;
                var density = mainDisplayInfo.Density;

                if (Device.Idiom == TargetIdiom.Phone)
                {
                    if (width > 750)
                        return (width / density) / 100 * 75; // on bigger screens only take up 75% of the screen
                    return (width / density) / 100 * 90;  // on smaller screens take up 90% of the width
                }

                if (Device.Idiom == TargetIdiom.Tablet)
                {
                    return (width / density) / 100 * 50; // tablets only take up 50%
                }

                return (width / density) / 100 * 85; // all others take up 85%
            }
            set { SetField(ref _PopupWidth, value); }
        }


        private bool IsANPR;
        private readonly Hub hub = Hub.Default;
        private RangeObservableCollection<RegistrationSuggestion> _RegistrationSuggestions = new RangeObservableCollection<RegistrationSuggestion>();
        public RangeObservableCollection<RegistrationSuggestion> RegistrationSuggestions
        {
            get { return _RegistrationSuggestions; }
            set { SetField(ref _RegistrationSuggestions, value); }
        }
        private HomePage homePage;

        public RegistrationResolverPopup(HomePage _homePage, List<RegistrationSuggestion> _registrationSuggestions, bool _isANPR)
        {
            this.IsANPR = _isANPR;
            this.homePage = _homePage;

            // Each suggestion starts marked as unsuccessful, with the not-found text as its Make.
            // Selection keys off that text, so these rows can't be chosen until a search replaces
            // the model.
            foreach (var regObj in _registrationSuggestions)
            {
                regObj.Vdm = new VelmeVikModel();
                regObj.Vdm.Success = false;
                regObj.DisplayMotAndTax = false;
                regObj.Vdm.VehicleDetails.Make = NO_VEHICLE_FOUND_MESSAGE;
                regObj.Vdm.VehicleDetails.Registration = regObj.SuggestedReg;
            }

            // Suggestions are filled in before InitializeComponent and before the binding context
            // is set, so the list binds to the full set.
            this.RegistrationSuggestions.AddRange(_registrationSuggestions);

            InitializeComponent();
            // Without ANPR, the label keeps whatever text the layout defines.
            if (_isANPR)
                InstructionsLabel.Text = "Multiple registrations were detected in the image.\n\nPlease tap the required registration below to load the vehicle details.\n";
            this.BindingContext = this;
        }

        public override void OnClose(object sender, System.EventArgs e)
        {
            base.OnClose(sender, e);
            this.homePage = null;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Searches run one at a time, each awaited, and only the spinner text changes between
            // them. A failed or thrown search leaves that row's placeholder in place, and the loop
            // continues with the next suggestion.
            foreach (var regObj in this.RegistrationSuggestions)
            {
                hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displaySpinner, "Searching for " + regObj.SuggestedReg, -1f));

                SimpleService simpleService = new SimpleService();

                try
                {
                    var vdm = await simpleService.Search(regObj.SuggestedReg, isRefreshing: false);

                    if (vdm.Success)
                    {
                        regObj.Vdm = vdm;
                        regObj.DisplayMotAndTax = true;
                    }
                }
                catch (Exception ex)
                {
                    AnalyticsManager.HandleException(Constants.EXCEPTION_SUMMARY_REGISTRATION_RESOLVER, this, ex);
                }
            }

            // Logged once, after every lookup has finished, together with the suggestion count and
            // the ANPR flag.
            AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_REGISTRATION_RESOLVER_DISPLAYED, new Dictionary<string, string>() {
                { "Qty Vrms", this.RegistrationSuggestions.Count.ToString() },
                { "IsANPR", IsANPR.ToString()}
            });
            hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner, "", -1f));
        }

        const string NO_VEHICLE_FOUND_MESSAGE = "NO VEHICLE FOUND";
        private async void Handle_ItemSelected(object sender, EventArgs e)
        {
            if (((SelectedItemChangedEventArgs)e).SelectedItem == null)
                return;

            var vdmSuggestion = (RegistrationSuggestion)((SelectedItemChangedEventArgs)e).SelectedItem;
            // Rows still holding the placeholder Make are ignored, apart from clearing the
            // selection below.
            if (!NO_VEHICLE_FOUND_MESSAGE.Equals(vdmSuggestion?.Vdm?.VehicleDetails?.Make))
            {
                Device.BeginInvokeOnMainThread(() => {
                    hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displaySpinner, "Loading " + vdmSuggestion.Vdm.VehicleDetails.Registration, -1f));
                });
                // The short delay comes before the handover. If the popup was closed during the
                // wait, homePage is null and the method returns without acting.
                await System.Threading.Tasks.Task.Delay(250);
                if (homePage == null)
                    return;

                homePage.HandleRegistrationResolver(vdmSuggestion.Vdm, IsANPR);

                AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_REGISTRATION_SELECTED, new Dictionary<string, string>() {
                        { "IsANPR", IsANPR.ToString()}
                    });

                // Closing here also clears homePage, so a second selection arriving after this
                // point returns early.
                OnClose(null, null);
            }

            ((ListView)sender).SelectedItem = null;
        }
    }
}
