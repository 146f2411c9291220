/*
 * Code-behind for the garage page that keeps the vehicle store in step with the selected vehicle
 * and binds the list to the page's view model. On appearing it stores and selects the current
 * vehicle, then rebuilds the list through SetListSource. SetListSource either fills and reloads
 * the list or clears it and marks the page as empty. Tap handlers open the add page or a popup
 * whose add and sort actions call back into this page.
 */
using System;
using System.Threading.Tasks;
using PubSub;
using Rg.Plugins.Popup.Services;
using Syncfusion.ListView.XForms;
using Syncfusion.ListView.XForms.Control.Helpers;
using GalveTor.ViewModels;
using GalveTor.Domain;
using GalveTor.Helpers;
using GalveTor.Popups;
using GalveTor.ConstantPages;
using IDisplayAlert = GalveTor.Interfaces.IDisplayAlert;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace GalveTor
{
    [XamlFilePath("GaragePage.xaml")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GaragePage : BaseContentPage
    {
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // The vehicle is saved and made current before RemoveIfEmpty runs, so that check sees
            // the vehicle as just stored.
            VehicleStore.AddOrUpdate(VehicleItemViewModel.Selected.GetVehicle());
            VehicleStore.SetCurrentVehicle(VehicleItemViewModel.Selected.Id);
            VehicleStore.RemoveIfEmpty(VehicleItemViewModel.Selected);

            VehicleStore.UpdateCurrentVehicle();
            VehicleItemViewModel.Selected.PopulateVehicle();

            SetListSource();
        }

        void SetListSource()
        {

            // With zero vehicles the list is not rebound: the item collection is cleared and
            // GaragePageEmpty is set to true.
            if (VehicleStore.Vehicles.Count > 0)
            {
                ((GaragePageViewModel)BindingContext).PopulateVehicleItemViewModels();
                ((GaragePageViewModel)BindingContext).GaragePageEmpty = false;
                // The item view models are rebuilt first, so the list binds to the fresh
                // collection before rendering is delayed and the data reloaded.
                GarageList.ItemsSource = ((GaragePageViewModel)BindingContext).VehicleItemViewModels;
                GarageList.DelayRender();
                GarageList.ReloadData();
                GarageList.LayoutManager = new LinearLayout();
            }
            else
            {
                ((GaragePageViewModel)BindingContext).VehicleItemViewModels.Clear();
                ((GaragePageViewModel)BindingContext).GaragePageEmpty = true;
            }
        }

        private void CenterActionBar(object obj)
        {
            VehicleStore.Vehicles.Sort();
            // SetListSource repopulates the items, so the list shows the store's new order.
            SetListSource();
        }

        private async void AddVehicle_Tapped(object obj)
        {
            var page = ((GaragePageViewModel)BindingContext);
            page.EditMode = false;
            await Navigation.PushAsync(new AddVehiclePage());
        }

        private async void Edit_Tapped(object obj)
        {
            var popup = new NavigationDrawerPopup()
            {
                AddAction = AddVehicle_Tapped,
                SortAction = SortList
            };

            async Task PushPopup() => await PopupNavigation.Instance.PushAsync(popup, true);

            async Task ShowPopup()
            {
                if (MainThread.IsMainThread)
                {
                    await PushPopup();
                }
                else
                {
                    // Off the main thread the push is only queued, so ShowPopup can return before
                    // the popup is shown.
                    MainThread.BeginInvokeOnMainThread(async () => await PushPopup());
                }
            }

            await ShowPopup();
        }

        internal static async Task ClosePopupAsync()
        {
            await PopupNavigation.Instance.PopAsync(true);
        }

        void SortList(object obj)
        {
            // The list is reloaded after the template swap so the existing items render with the
            // new template.
            GarageList.ItemTemplate = SortTemplate;
            GarageList.DelayRender();
            GarageList.ReloadData();
        }

        /// <summary>
        /// m backs the store's string value, read and written through the two delegates in
        /// LoadGarage.
        /// </summary>
        string m;

        void LoadGarage(object obj = null)
        {
            VehicleStore.InitVehicleStore(x => m = x, () => m);
            SetListSource();
        }

        protected override void OnCurrentPageChanged()
        {
            base.OnCurrentPageChanged();
            VehicleStore.RemoveIfEmpty(VehicleItemViewModel.Selected);
        }
    }
}
