/*
 * Popup bound to itself whose width property is set to 85 percent of the current page's width each
 * time it appears.
 */
namespace GalveTor.Popups
{
    using GalveTor;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public partial class NewVersionPopup : BasePopup
    {
        private double _PopupWidthCustom;

        public NewVersionPopup()
        {
            this.InitializeComponent();
            // Binding to itself lets the XAML read PopupWidthCustom directly.
            this.BindingContext = this;
        }

        protected override bool OnBackgroundClicked() {
            return false;
        }

        public double PopupWidthCustom
        {
            get => _PopupWidthCustom;
            set => SetField(ref _PopupWidthCustom, value, nameof(PopupWidthCustom));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // For a page 400 wide: 400 / 100 * 85 = 340.
            this.PopupWidthCustom = GalveTorApp.GetCurrentPage().Width / 100 * 85;
        }
    }
}
