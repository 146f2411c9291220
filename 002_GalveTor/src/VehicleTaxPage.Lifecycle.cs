/*
 * Holds the bindable state and lifecycle handlers of the vehicle tax page. Standard and
 * premium-rate payment and total-cost strings start as "N/A", and properties write them through
 * SetField. The constructor makes the page its own BindingContext, so the layout binds to these
 * properties. The page stays subscribed to ToggleVehicleInGarageEvent on the hub while shown and
 * unsubscribes when hidden. On each appearance it may warn that the recorded CO2 emissions are
 * zero.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PubSub;
using System.Text.RegularExpressions;

namespace GalveTor
{
    public partial class VehicleTaxPage : BaseContentPage
    {
        /// <summary>
        /// Each string shows "N/A" until a value is assigned, so an amount that is never calculated
        /// still displays text.
        /// </summary>
        string _DirectDebitMonthly = "N/A";
        string _DirectDebitSixMonths = "N/A";
        string _DirectDebitTwelveMonths = "N/A";
        string _SinglePaymentSixMonths = "N/A";
        string _SinglePaymentTweleveMonths = "N/A";

        string _TotalCostDirectDebitMonthly = "N/A";
        string _TotalCostDirectDebitSixMonths = "N/A";
        string _TotalCostDirectDebitTwelveMonths = "N/A";
        string _TotalCostSinglePaymentSixMonths = "N/A";
        string _TotalCostSinglePaymentTwelveMonths = "N/A";

        /// <summary>
        /// Premium-rate counterparts of the amounts above, with the same "N/A" default.
        /// </summary>
        string _DirectDebitMonthlyPrem = "N/A";
        string _DirectDebitSixMonthsPrem = "N/A";
        string _DirectDebitTwelveMonthsPrem = "N/A";
        string _SinglePaymentSixMonthsPrem = "N/A";
        string _SinglePaymentTweleveMonthsPrem = "N/A";

        string _TotalCostDirectDebitMonthlyPrem = "N/A";
        string _TotalCostDirectDebitSixMonthsPrem = "N/A";
        string _TotalCostDirectDebitTwelveMonthsPrem = "N/A";
        string _TotalCostSinglePaymentSixMonthsPrem = "N/A";
        string _TotalCostSinglePaymentTwelveMonthsPrem = "N/A";
        string _PremiumRate = "N/A";

        bool _DisplayErrorMessage;
        bool _DisplayEmissionsGraph;
        int _EmissionsGraphMarker;
        bool _DisplayEmissions;
        bool _IsNotHistoricExempt;
        bool _IsRegisteredMarch2001ToMarch2017;
        bool _IsRegisteredPostApril2017;
        bool _IsRegisteredPreApril2017;

        /// <summary>
        /// Each property reads its backing field directly and assigns through SetField.
        /// </summary>
        public string DirectDebitMonthly { get => _DirectDebitMonthly; set => SetField(ref _DirectDebitMonthly, value); }
        public string DirectDebitSixMonths { get => _DirectDebitSixMonths; set => SetField(ref _DirectDebitSixMonths, value); }
        public string DirectDebitTwelveMonths { get => _DirectDebitTwelveMonths; set => SetField(ref _DirectDebitTwelveMonths, value); }
        public string SinglePaymentSixMonths { get => _SinglePaymentSixMonths; set => SetField(ref _SinglePaymentSixMonths, value); }
        public string SinglePaymentTwelveMonths { get => _SinglePaymentTweleveMonths; set => SetField(ref _SinglePaymentTweleveMonths, value); }
        public string TotalCostDirectDebitMonthly { get => _TotalCostDirectDebitMonthly; set => SetField(ref _TotalCostDirectDebitMonthly, value); }
        public string TotalCostDirectDebitSixMonths { get => _TotalCostDirectDebitSixMonths; set => SetField(ref _TotalCostDirectDebitSixMonths, value); }
        public string TotalCostDirectDebitTwelveMonths { get => _TotalCostDirectDebitTwelveMonths; set => SetField(ref _TotalCostDirectDebitTwelveMonths, value); }
        public string TotalCostSinglePaymentSixMonths { get => _TotalCostSinglePaymentSixMonths; set => SetField(ref _TotalCostSinglePaymentSixMonths, value); }
        public string TotalCostSinglePaymentTwelveMonths { get => _TotalCostSinglePaymentTwelveMonths; set => SetField(ref _TotalCostSinglePaymentTwelveMonths, value); }
        public string DirectDebitMonthlyPrem { get => _DirectDebitMonthlyPrem; set => SetField(ref _DirectDebitMonthlyPrem, value); }
        public string DirectDebitSixMonthsPrem { get => _DirectDebitSixMonthsPrem; set => SetField(ref _DirectDebitSixMonthsPrem, value); }
        public string DirectDebitTwelveMonthsPrem { get => _DirectDebitTwelveMonthsPrem; set => SetField(ref _DirectDebitTwelveMonthsPrem, value); }
        public string SinglePaymentSixMonthsPrem { get => _SinglePaymentSixMonthsPrem; set => SetField(ref _SinglePaymentSixMonthsPrem, value); }
        public string SinglePaymentTwelveMonthsPrem { get => _SinglePaymentTweleveMonthsPrem; set => SetField(ref _SinglePaymentTweleveMonthsPrem, value); }
        public string TotalCostDirectDebitMonthlyPrem { get => _TotalCostDirectDebitMonthlyPrem; set => SetField(ref _TotalCostDirectDebitMonthlyPrem, value); }
        public string TotalCostDirectDebitSixMonthsPrem { get => _TotalCostDirectDebitSixMonthsPrem; set => SetField(ref _TotalCostDirectDebitSixMonthsPrem, value); }
        public string TotalCostDirectDebitTwelveMonthsPrem { get => _TotalCostDirectDebitTwelveMonthsPrem; set => SetField(ref _TotalCostDirectDebitTwelveMonthsPrem, value); }
        public string TotalCostSinglePaymentSixMonthsPrem { get => _TotalCostSinglePaymentSixMonthsPrem; set => SetField(ref _TotalCostSinglePaymentSixMonthsPrem, value); }
        public string PremiumRate { get => _PremiumRate; set => SetField(ref _PremiumRate, value); }

        /// <summary>
        /// Stores the vehicle model, loads the layout and wires up the page. Android gets an
        /// explicit title, the hub subscription starts here, and BindingContext = this makes the
        /// page's own properties the binding source.
        /// </summary>
        public VehicleTaxPage(VelmeVikModel _Vdm)
        {
            if (Xamarin.Forms.Device.RuntimePlatform.Equals("Android"))
            {
                this.Title = "Vehicle Details";
            }

            Vdm = _Vdm;
            InitializeComponent();
            
            hub.Subscribe<ToggleVehicleInGarageEvent>(this, HandleToggleVehicleInGarageEvent);

            BindingContext = this;
        }
        
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Dropping the subscription when hidden stops toggle events from running the handler
            // while the page is off screen.
            hub.Unsubscribe<ToggleVehicleInGarageEvent>(this, null);
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Unsubscribing before subscribing removes any existing subscription before one is
            // added again, including the constructor's on first appearance.
            hub.Unsubscribe<ToggleVehicleInGarageEvent>(this, null);
            hub.Subscribe<ToggleVehicleInGarageEvent>(this, HandleToggleVehicleInGarageEvent);

            // The recorded emissions are checked only when IsRegisteredMarch2001ToMarch2017,
            // IsNotHistoricExempt and IsCar are true and IsElectric is false.
            if (IsRegisteredMarch2001ToMarch2017 && IsNotHistoricExempt && IsCar && !IsElectric)
            {
                int emission;
                // Non-digits are stripped before parsing, so "0 g/km" reads as 0 and "145g/km" as
                // 145. Text with no digits fails to parse, and no popup is shown.
                if (int.TryParse(Regex.Replace(Vdm.VehicleDetails.CO2Emissions, "[^0-9]+", string.Empty), out emission))
                {
                    // Only a zero reading shows the warning, and a true result from the popup
                    // opens the DVLA contact link.
                    if (emission == 0)
                    {
                        if (await DisplayAlertPopup("GalveTor", "Vehicle tax is based on emissions and weight data from the DVLA\n\n" +
                                       "If this data is incorrect or missing this will affect the calculated price and is beyond our control\n\n" +
                                       "Please contact the DVLA if the data is incorrect",
                                       "Contact DVLA", "OK", null))
                        {
                            await Utility.ViewURL(Constants.DVLA_CONTACT, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts a support email whose body carries the vehicle's registration.
        /// </summary>
        public void SendFeedback(object sender, EventArgs e)
        {
            SendEmail("VED Error", "Vehicle Reg: " + Vdm.VehicleDetails.Registration);
        }

    }
}
