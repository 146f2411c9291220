/*
 * Dials a phone number when a button is tapped, passing that button's CommandParameter to the
 * system launcher as a tel: URI.
 */
using System;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;

namespace GalveTor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VehicleCheckPage : BaseContentPage
    {
        public VehicleCheckPage()
        {
            InitializeComponent();
        }

        private async void ContactFinance(object sender, EventArgs e)
        {
            // The tel: scheme opens the phone dialer with the number filled in.
            await Launcher.OpenAsync("tel:" + (sender as Button).CommandParameter.ToString());
        }
    }
}
