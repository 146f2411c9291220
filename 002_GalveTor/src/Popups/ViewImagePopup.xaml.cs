/*
 * Popup that shows an image for a vehicle model, binding to its own Vdm and to a width worked out
 * from the main page.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveTor.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewImagePopup : BasePopup
    {
        VelmeVikModel _Vdm;
        public VelmeVikModel Vdm
        {
            get
            {
                return _Vdm;
            }
            set
            {
                SetField(ref _Vdm, value);
            }
        }

        public ViewImagePopup(VelmeVikModel _Vdm)
        {
            InitializeComponent();
            Vdm = _Vdm;
            BindingContext = this;
        }
        double _PopupWidthImagePopup;
        public double PopupWidthImagePopup
        {
            get
            {
                // Recomputed on each read as 85 percent of the main page width; for example, a
                // width of 400 gives 340.
                return Application.Current.MainPage.Width / 100 * 85;
            }
            set
            {
                SetField(ref _PopupWidthImagePopup, value);
            }
        }

    }
}
