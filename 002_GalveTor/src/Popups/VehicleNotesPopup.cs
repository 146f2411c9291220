/*
 * A popup that shows notes for the vehicle model passed to its constructor, with its XAML bound to
 * itself.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveTor.Popups
{
    public partial class VehicleNotesPopup : BasePopup
    {
        private VelmeVikModel _Vdm;
        public VelmeVikModel Vdm
        {
            get { return _Vdm; }
            set { SetField(ref _Vdm, value); }
        }

        public VehicleNotesPopup(VelmeVikModel _Vdm)
        {
            InitializeComponent();
            Vdm = _Vdm;
            // This comes after Vdm is assigned, so the first binding pass already sees the model.
            BindingContext = this;
        }
    }
}
