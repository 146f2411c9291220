/*
 * Turns a tap on the add-premium-discount control into a premium-details display request, tagged
 * with a vehicle-check discount constant.
 */
using System;
using System.Net.Http;
using Particle.Forms;
using Syncfusion.XForms.ListView;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveTor
{
    public partial class VehicleCheckPage : BaseContentPage
    {
        private async void OnTappedAddPremiumDiscount(object sender, EventArgs e)
        {
            // A missing or non-string parameter becomes null, which concatenation treats as empty,
            // so DisplayPremiumDetails then receives only a space and the constant.
            var parameter = ((TappedEventArgs)e).Parameter is string
                                ? (string)(((TappedEventArgs)e).Parameter)
                                : null;
            await DisplayPremiumDetails(parameter + " " + Constants.ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_VEHICLE_CHECK_DISCOUNT);
        }

    }
}
