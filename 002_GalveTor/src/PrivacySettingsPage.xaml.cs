/*
 * Shows six marketing and privacy switches, loads their values from the server, and saves all six
 * back when HandleSwitchToggled runs. The constructor disables the switches and schedules
 * InitialiseSwitchesFromServer on the main thread. On a successful load, that method sets each
 * switch, enables them, and sets SwitchesInitialised, which lets HandleSwitchToggled send updates.
 * Failed loads and failed saves both go through HandleMarketingPreferencesError, whose retry
 * reloads the values from the server.
 */
using Ninject;
using System;
using Xamarin.Forms;
using System.Threading.Tasks;
using GalveTor.Models.Entities;
using GalveTor.Base;
using GalveTor.Services;
using System.Collections.Generic;

namespace GalveTor
{
    public partial class PrivacySettingsPage : BaseContentPage
    {
        /// <summary>
        /// Stays false until the first successful load. While it is false, HandleSwitchToggled does
        /// nothing, so setting IsToggled during loading does not send preferences back to the
        /// server.
        /// </summary>
        bool SwitchesInitialised = false;
        SimpleService simpleService = new SimpleService();
        /// <summary>
        /// Each server call on this page resolves SimpleService from this shared kernel.
        /// </summary>
        StandardKernel kernel = NinjectKernel.Instance.kernel;

        public PrivacySettingsPage()
        {
            if (Device.RuntimePlatform.Equals("Android"))
            {
                Title = "My Account";
            }

            InitializeComponent();

            BindingContext = this;

            // The switches stay disabled until the server values arrive, so the user cannot change
            // them before their real state is known.
            GalveTorMarketingSwitch.IsEnabled = false;
            ThirdPartyMarketingSwitch.IsEnabled = false;
            PartnerMarketingSwitch.IsEnabled = false;
            LocationMarketingSwitch.IsEnabled = false;
            DiagnosticsMarketingSwitch.IsEnabled = false;
            GalveTorEmailReminderSwitch.IsEnabled = false;

            // A constructor cannot await, so the load is queued to run on the main thread after
            // construction.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await InitialiseSwitchesFromServer();
            });
        }

        private async Task InitialiseSwitchesFromServer()
        {
            MarketingPreferencesResponse marketingPreferencesResponse = await kernel.Get<SimpleService>().GetMarketingPreferences();
            
            if (!marketingPreferencesResponse.Success)
            {
               await HandleMarketingPreferencesError(marketingPreferencesResponse, false);
            }
            else
            {
                // A missing (null) preference is shown as off. For example, a null
                // GalveTorMarketingPref gives false, and true gives true.
                GalveTorMarketingSwitch.IsToggled =
                    marketingPreferencesResponse.MarketingPreferences.GalveTorMarketingPref != null
                            && marketingPreferencesResponse.MarketingPreferences.GalveTorMarketingPref.Value;
                PartnerMarketingSwitch.IsToggled = 
                    marketingPreferencesResponse.MarketingPreferences.PartnerMarketingPref != null
                            && marketingPreferencesResponse.MarketingPreferences.PartnerMarketingPref.Value;
                ThirdPartyMarketingSwitch.IsToggled =
                    marketingPreferencesResponse.MarketingPreferences.ThirdPartyMarketingPref != null
                            && marketingPreferencesResponse.MarketingPreferences.ThirdPartyMarketingPref.Value;
                LocationMarketingSwitch.IsToggled = 
                    marketingPreferencesResponse.MarketingPreferences.LocationMarketingPref != null
                            && marketingPreferencesResponse.MarketingPreferences.LocationMarketingPref.Value;
                DiagnosticsMarketingSwitch.IsToggled =
                    marketingPreferencesResponse.MarketingPreferences.DiagnosticMarketingPref != null
                            && marketingPreferencesResponse.MarketingPreferences.DiagnosticMarketingPref.Value;
                GalveTorEmailReminderSwitch.IsToggled =
                    marketingPreferencesResponse.MarketingPreferences.EmailReminders != null
                            && marketingPreferencesResponse.MarketingPreferences.EmailReminders.Value;
                
                EnableSwitches(true);
                // This is set only after every IsToggled assignment above, so any toggle events
                // those assignments raise are ignored rather than saved.
                SwitchesInitialised = true;
            }
        }

        private async Task HandleMarketingPreferencesError(BaseServerResponse serverResponse, bool shouldEnableSwitches)
        {
            // A failed load passes false and keeps the switches disabled. A failed save passes
            // true and leaves them usable with the user's values. Choosing Retry reloads from the
            // server rather than resending the save.
            EnableSwitches(shouldEnableSwitches);
            bool userTriedAgain = await DisplayAlertPopup("Marketing Preferences Error", serverResponse.ServiceMessage, "Retry", "Cancel");
            if (userTriedAgain)
                await InitialiseSwitchesFromServer();
        }

        /// <summary>
        /// Sends the complete set of six values, not only the one that changed. Any switch toggle
        /// before the first successful load is ignored.
        /// </summary>
        public async void HandleSwitchToggled(object sender, EventArgs e)
        {
            if (SwitchesInitialised)
            {
                MarketingPreferences marketingPreferences = new MarketingPreferences() {
                    GalveTorMarketingPref = GalveTorMarketingSwitch.IsToggled,
                    PartnerMarketingPref = PartnerMarketingSwitch.IsToggled,
                    ThirdPartyMarketingPref = ThirdPartyMarketingSwitch.IsToggled,
                    LocationMarketingPref = LocationMarketingSwitch.IsToggled,
                    DiagnosticMarketingPref = DiagnosticsMarketingSwitch.IsToggled,
                    EmailReminders = GalveTorEmailReminderSwitch.IsToggled
                };
                BaseServerResponse updateMarketingPreferenceResponse = await kernel.Get<SimpleService>().SetMarketingPreferences(marketingPreferences);
                // Records success as the string "True" or "False" whether or not the save worked.
                AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_PROFILE_PRIVACY_CHANGE, 
                                               new Dictionary<string, string> { { "Success", updateMarketingPreferenceResponse.Success.ToString()} });

                if (!updateMarketingPreferenceResponse.Success)
                    await HandleMarketingPreferencesError(updateMarketingPreferenceResponse, true);
                else
                    EnableSwitches(true);
            }
        }

        /// <summary>
        /// Applies the same enabled state to all six switches together.
        /// </summary>
        void EnableSwitches(bool shouldEnableSwitches)
        {
            GalveTorMarketingSwitch.IsEnabled = shouldEnableSwitches;
            ThirdPartyMarketingSwitch.IsEnabled = shouldEnableSwitches;
            PartnerMarketingSwitch.IsEnabled = shouldEnableSwitches;
            LocationMarketingSwitch.IsEnabled = shouldEnableSwitches;
            DiagnosticsMarketingSwitch.IsEnabled = shouldEnableSwitches;
            GalveTorEmailReminderSwitch.IsEnabled = shouldEnableSwitches;
        }

    }
}
