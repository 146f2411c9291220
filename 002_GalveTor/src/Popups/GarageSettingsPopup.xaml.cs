/*
 * Lets the user change garage display and behaviour preferences from a popup opened over a
 * GaragePage. The constructor copies the current saved values from UserSettingsService into five
 * switches. Each switch's Toggled handler logs an analytics event and writes the new value back
 * through UserSettingsService; the expanded-view and search handlers also update the host page
 * directly. The handlers do nothing until OnAppearing sets hasLoaded, and OnClose drops the page
 * reference.
 */
using System;
using System.Collections.Generic;
using GalveTor.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveTor.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GarageSettingsPopup : BasePopup
    {
        /// <summary>
        /// Stays false until OnAppearing runs, so Toggled events raised while the constructor seeds
        /// the switches are ignored instead of being logged and saved as user changes.
        /// </summary>
        private bool hasLoaded = false;

        /// <summary>
        /// Host page whose layout the expanded-view and search switches change live; cleared in
        /// OnClose.
        /// </summary>
        private GaragePage garagePage;

        public GarageSettingsPopup(GaragePage _garagePage)
        {
            garagePage = _garagePage;

            InitializeComponent();

            // The switch controls exist only after InitializeComponent. hasLoaded is still false
            // here, so these assignments only set the UI and the handlers skip their work.
            SwitchExpandedView.IsToggled = UserSettingsService.Instance.UserSettings.GarageView == UserSettingsModel.GarageViewEnum.Expanded ? true : false;
            SwitchAutoUpdate.IsToggled = UserSettingsService.Instance.UserSettings.AutoUpdate;
            SwitchAutoReminders.IsToggled = UserSettingsService.Instance.UserSettings.AutoSetReminders;
            SwitchDisplaySearch.IsToggled = UserSettingsService.Instance.UserSettings.DisplayGarageSearch;
            SwitchAutoBackup.IsToggled = UserSettingsService.Instance.UserSettings.GarageAutoBackup;

            BindingContext = this;
        }

        #region switcher methods

        private void SwitchToggledExpandedView(object sender, ToggledEventArgs e)
        {
            if (hasLoaded)
            {
                // Inverts the page's own flag instead of reading the switch, so it relies on the
                // page's ExpandedView matching the switch's starting state. The new value then
                // picks both the row height (140 for expanded, 55 for compact) and the saved view
                // mode.
                garagePage.ExpandedView = !garagePage.ExpandedView;
                AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_GARAGE_SETTING_CHANGED, new Dictionary<string, string> { { "Why", "Expanded:" + garagePage.ExpandedView.ToString() } });

                if (garagePage.ExpandedView)
                {
                    garagePage.SetRowHeight(140);
                    UserSettingsService.Instance.SetGarageView(UserSettingsModel.GarageViewEnum.Expanded);
                }
                else
                {
                    garagePage.SetRowHeight(55);
                    UserSettingsService.Instance.SetGarageView(UserSettingsModel.GarageViewEnum.Compact);
                }
            }
        }

        private void SwitchToggledAutoUpdate(object sender, ToggledEventArgs e)
        {
            if (hasLoaded)
            {
                AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_GARAGE_SETTING_CHANGED, new Dictionary<string, string> { { "Why", "Auto Update:" + SwitchAutoUpdate.IsToggled.ToString() } });

                if (SwitchAutoUpdate.IsToggled)
                    UserSettingsService.Instance.SetAutoUpdate(true);
                else
                    UserSettingsService.Instance.SetAutoUpdate(false);
            }
        }

        private void SwitchToggledAutoReminders(object sender, ToggledEventArgs e)
        {
            if (hasLoaded)
            {
                AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_GARAGE_SETTING_CHANGED, new Dictionary<string, string> { { "Why", "Auto Reminders:" + SwitchAutoReminders.IsToggled.ToString() } });

                if (SwitchAutoReminders.IsToggled)
                    UserSettingsService.Instance.SetAutoSetReminders(true);
                else
                    UserSettingsService.Instance.SetAutoSetReminders(false);
            }
        }

        private void SwitchToggledDisplaySearch(object sender, ToggledEventArgs e)
        {
            if (hasLoaded)
            {
                AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_GARAGE_SETTING_CHANGED, new Dictionary<string, string> { { "Why", "Display Search:" + SwitchDisplaySearch.IsToggled.ToString() } });

                // Shows or hides the host page's search bar at once and also saves the choice so
                // it applies next time.
                if (SwitchDisplaySearch.IsToggled)
                {
                    garagePage.SetSearchBarVisible(true);
                    UserSettingsService.Instance.SetDisplayGarageSearch(true);
                }
                else
                {
                    garagePage.SetSearchBarVisible(false);
                    UserSettingsService.Instance.SetDisplayGarageSearch(false);
                }
            }
        }

        private void SwitchToggledAutoBackup(object sender, ToggledEventArgs e)
        {
            if (hasLoaded)
            {
                AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_GARAGE_SETTING_CHANGED, new Dictionary<string, string> { { "Why", "Auto Backup:" + SwitchAutoBackup.IsToggled.ToString() } });
                UserSettingsService.Instance.SetGarageAutoBackup(SwitchAutoBackup.IsToggled);
            }
        }

        #endregion switcher methods

        #region popup event overrides

        public override void OnClose(object sender, EventArgs e)
        {
            base.OnClose(sender, e);

            // Releases the host page after the base close handling, so the closed popup no longer
            // holds it.
            garagePage = null;
        }

        /// <summary>
        /// Opens the settings help on top of this popup through Utility.DisplayPopup, which
        /// receives the popup type, its name and the push action.
        /// </summary>
        private async void OnHelp(object sender, EventArgs e)
        {
            var popup = new SettingsHelpPopup();

            await Utility.DisplayPopup(popup, typeof(SettingsHelpPopup), nameof(SettingsHelpPopup), async () => { await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup, false); });
        }

        #region page event overrides

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Set after the base appearance work; from here on, switch changes count as user
            // edits.
            hasLoaded = true;
        }

        #endregion page event overrides

        #region child event overrides

        protected override bool OnBackButtonPressed()
        {
            // False lets the back button fall through to the popup library's default handling,
            // which closes the popup.
            return false;
        }

        protected override bool OnBackgroundClicked()
        {
            // True tells the popup library to close this popup when the user taps outside it.
            return true;
        }

        #endregion child event overrides

        #endregion popup event overrides
    }
}
