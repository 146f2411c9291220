/*
 * Shows a navigation drawer menu over a GaragePage and forwards each menu tap to the matching
 * GaragePage handler, passing null for the sender and arguments. Closing asks the page to hide the
 * drawer and then drops the page reference.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveTor.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NavigationDrawerPopup : BasePopup
    {
        GaragePage garagePage;

        public NavigationDrawerPopup(GaragePage _GaragePage)
        {
            garagePage = _GaragePage;
            InitializeComponent();
            BindingContext = this;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The menu grid is made visible only when the popup appears.
            MenuGrid.IsVisible = true;
        }

        public override void OnClose(object sender, EventArgs e)
        {
            // After garagePage is cleared, the tap handlers below would dereference null, so they
            // are valid only until the popup is closed.
            garagePage.HideNavigationDrawer(null, null);
            garagePage = null;
        }

        void HandleStatsTapped(object sender, EventArgs e)
        {
            garagePage.HandleStatsTapped(null, null);
        }

        void HandleRemindersTapped(object sender, EventArgs e)
        {
            garagePage.HandleRemindersTapped(null, null);
        }

        void HandleViewArchivedVehiclesTapped(object sender, EventArgs e)
        {
            garagePage.HandleViewArchivedVehiclesTapped(null, null);
        }

        void HandleSortClicked(System.Object sender, System.EventArgs e)
        {
            garagePage.HandleSortClicked(null, null);
        }

        void ViewGarageSettings(System.Object sender, System.EventArgs e)
        {
            garagePage.ViewGarageSettings(null, null);
        }

        protected override bool OnBackButtonPressed()
        {
            return false;
        }

        protected override bool OnBackgroundClicked()
        {
            return true;
        }
    }
}
