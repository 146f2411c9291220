using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PubSub;
using GalveTor.ViewModel;
using System.Text.RegularExpressions;

namespace GalveTor
{
    public partial class VehicleTaxPage : BaseContentPage
    {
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
            hub.Unsubscribe<ToggleVehicleInGarageEvent>(this, null);
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (IsRegisteredMarch2001ToMarch2017 && IsNotHistoricExempt && IsCar && !IsElectric)
            {
                int emission;
                if (int.TryParse(Regex.Replace(Vdm.VehicleDetails.CO2Emissions, "[^0-9]+", string.Empty), out emission))
                {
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

        public void SendFeedback(object sender, EventArgs e)
        {
            SendEmail("VED Error", "Vehicle Reg: " + Vdm.VehicleDetails.Registration);
        }

    }
}
