using System;
using Xamarin.Forms;
using PubSub;
using GalveTor.Services;

namespace GalveTor
{
    public partial class VehicleCheckPage : BaseContentPage
    {
        // --------------------------------------------------------------------

        void CheckVehicle(bool isSalvageCheck)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Without this it scrollsdown to the SalvageDetailLayout.

                VINText.Text = "";

                // Fudge to enable/disable FinanceRow3 button.

                OnPropertyChanged("IsVehicleChecked");
                OnPropertyChanged("IsVehicleSalvageChecked");

                Logger.Log(this,
                    $"inGarage={IsInGarage}, IsVehicleChecked={IsVehicleChecked}, IsVehicleSalvageChecked={IsVehicleSalvageChecked}");

                if (isSalvageCheck)
                {
                    InitSalvageCheckDisplay();
                    Device.BeginInvokeOnMainThread(() => ScrollView.ScrollToAsync(SalvageCheckLayout, ScrollToPosition.Start, true));
                }
                else
                {
                    // Can't SCrollToAync a grid, so get the stack layout to do it, and
                    // the scrolldown value should be the height of the grid.

                    await ScrollHack(ScrollView, true);
                }

                hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner, "", -1));
                hub.Publish(new ViewVehicleDetailsEvent(Vdm, "VehicleChecked"));

                UpdateSalvageCheckAvailability();
            });
        }
    }
}
