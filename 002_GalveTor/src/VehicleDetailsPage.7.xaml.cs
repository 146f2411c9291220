/*
 * Code-behind for a vehicle details page whose view model is read from its BindingContext; tapping
 * the insurance-quote element opens that view model's quote URL through a DependencyService URL
 * opener.
 */
using Particle.Forms;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveTor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VehicleDetailsPage : BaseContentPage
    {
        /// <summary>
        /// Yields null when BindingContext is unset or holds another type.
        /// </summary>
        private VehicleDetailsViewModel _currentVehicleDetails
        {
            get
            {
                return BindingContext as VehicleDetailsViewModel;
            }
        }

        public VehicleDetailsPage()
        {
            InitializeComponent();
        }

        async void OnTappedInsuranceQuote(object sender, EventArgs args)
        {
            await DependencyService.Get<IUrlOpener>().OpenUrl(_currentVehicleDetails.ConfusedInsuranceQuoteUrl);
        }
    }
}
