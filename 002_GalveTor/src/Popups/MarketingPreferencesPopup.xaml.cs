/*
 * Asks the user to opt in to marketing emails through two check boxes and sends the choice to the
 * server. Either command saves through SetMarketingPreferences and then closes the popup. When a
 * save fails, the user is offered a retry that calls the save again, so the prompt repeats until a
 * save succeeds or the user picks Cancel. Preferences that have no check box are copied from the
 * response passed to the constructor.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Ninject;
using GalveTor.Base;
using GalveTor.Models.Entities;
using GalveTor.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveTor.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MarketingPreferencesPopup : BasePopup
    {
        MarketingPreferencesResponse marketingPreferencesResponse;

        public ICommand SubscribeAllCommand { get; protected set; }
        public ICommand SubscribeSelectedCommand { get; protected set; }
        
        public MarketingPreferencesPopup(MarketingPreferencesResponse _marketingPreferencesResponse)
        {   
            marketingPreferencesResponse = _marketingPreferencesResponse;

            // Ticks both boxes, then waits 750 ms before saving, so the ticks are visible before
            // the popup closes.
            SubscribeAllCommand = new Command(async () =>
            {
                CheckBoxNewsletter.IsChecked = true;
                CheckBoxPartnerPromotions.IsChecked = true;
                await Task.Delay(750);
                await SetMarketingPreferences();
                OnClose(null, null);
            });

            SubscribeSelectedCommand = new Command(async () =>
            {
                // With neither box ticked, nothing is saved and the popup stays open with a hint.
                if (!CheckBoxNewsletter.IsChecked && !CheckBoxPartnerPromotions.IsChecked)
                {
                    await DisplayAlert("GalveTor", "To receive reminders by email please select the option 'Sign up to Your Garage in Your Inbox", "OK");
                }
                else
                {
                    await SetMarketingPreferences();
                    OnClose(null, null);
                }
            });

            InitializeComponent();
            BindingContext = this;

            // Both boxes start unticked, whatever the response held.
            CheckBoxNewsletter.IsChecked = false;
            CheckBoxPartnerPromotions.IsChecked = false;
        }

        protected override bool OnBackButtonPressed()
        {
            return false;
        }

        protected override bool OnBackgroundClicked()
        {
            return true;
        }

        async Task SetMarketingPreferences()
        {
            // The location and diagnostic choices keep the values from the server response, with
            // null read as false.
            MarketingPreferences marketingPreferences = new MarketingPreferences
            {
                GalveTorMarketingPref = CheckBoxNewsletter.IsChecked,
                PartnerMarketingPref = CheckBoxNewsletter.IsChecked,
                ThirdPartyMarketingPref = CheckBoxPartnerPromotions.IsChecked,
                LocationMarketingPref = marketingPreferencesResponse.MarketingPreferences.LocationMarketingPref ?? false,
                DiagnosticMarketingPref = marketingPreferencesResponse.MarketingPreferences.DiagnosticMarketingPref ?? false,
                EmailReminders = CheckBoxNewsletter.IsChecked
            };

            BaseServerResponse bsr = await NinjectKernel.Instance.kernel.Get<SimpleService>().SetMarketingPreferences(marketingPreferences);
            // The analytics event records whether the save succeeded, as the text of bsr.Success.
            AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_PROFILE_PRIVACY_CHANGE, new System.Collections.Generic.Dictionary<string, string> { { "Success", (bsr.Success.ToString() ?? "") } });
            if (!bsr.Success)
            {
                await HandleMarketingPreferencesError(bsr);
            }
        }

        async Task HandleMarketingPreferencesError(BaseServerResponse serverResponse)
        {
            // Choosing Retry calls SetMarketingPreferences again, which can lead back here, so
            // each failure asks again.
            bool selectedOption = await GalveTorApp.GetCurrentPage().DisplayAlertPopup("Marketing Preferences Error", serverResponse.ServiceMessage, "Retry", "Cancel");
            if (selectedOption)
            {
                await SetMarketingPreferences();
            }
        }
    }
}
