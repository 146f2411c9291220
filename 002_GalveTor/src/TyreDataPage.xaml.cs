/*
 * Displays a self-bound page that handles hub ToggleVehicleInGarageEvent messages only while on
 * screen.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveTor
{
    public partial class TyreDataPage : BaseContentPage
    {
        public TyreDataPage(VelmeVikModel _vdm)
        {
            Vdm = _vdm;
            InitializeComponent();
            // The page itself is the binding source, so XAML can bind to Vdm directly.
            BindingContext = this;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            hub.Subscribe<ToggleVehicleInGarageEvent>(this, HandleToggleVehicleInGarageEvent);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Pairs with the subscribe in OnAppearing, so a hidden page stops handling events.
            hub.Unsubscribe<ToggleVehicleInGarageEvent>(this);
        }
    }
}
