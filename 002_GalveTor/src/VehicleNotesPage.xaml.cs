/*
 * Holds the private state of a partial Xamarin.Forms page whose XAML is compiled at build time:
 * boolean flags, an image width and a text value, all left at their defaults apart from one
 * explicit false.
 */
using Newtonsoft.Json;
using PCLStorage;
using Plugin.CrossShovePlugin;
using Rg.Plugins.Popup.Extensions;
using Syncfusion.SfListView.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveTor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VehicleNotesPage : BaseContentPage
    {
        private bool _DisplayWarningMessage;
        private bool _DisplayServices;
        private bool _CanEditPurchaseDetails;
        private bool _CanEditSoldDetails;
        private bool _IsCambeltMileageVisible;
        private bool _IsServiceMileageVisible;
        private bool _IsEditingEnabled;
        private bool _DisplayNotesPlaceholder;
        private bool _DisplayNotes;
        private bool _HasPremiumIap;
        private bool _DisplayPadlock;

        /// <summary>
        /// Starts at 0 until assigned.
        /// </summary>
        private double _ImageWidth;
        /// <summary>
        /// Starts as null, not an empty string, until assigned.
        /// </summary>
        private string _CalculatedInsuranceMileageLimit;
        private bool _DisplayCalculatedInsuranceMileageLimit;
        /// <summary>
        /// The explicit false matches the default every other bool field here already has.
        /// </summary>
        private bool PvdDetailsLoaded = false;
        private bool ManagingVehicleImage;

    }
}
