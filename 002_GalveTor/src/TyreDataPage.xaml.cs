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
            hub.Subscribe<ToggleVehicleInGarageEvent>(this, HandleToggleVehicleInGarageEvent);
            BindingContext = this;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            hub.Unsubscribe<ToggleVehicleInGarageEvent>(this);
        }
    }
}
