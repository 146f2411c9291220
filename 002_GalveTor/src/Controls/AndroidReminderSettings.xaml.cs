/*
 * Decides whether to show an Android-only panel that asks the user to change battery-saving and
 * auto-start settings, and supplies the commands its buttons bind to.
 * RefreshAndroidReminderProperties combines the auto-start config from the startup response, a
 * stored disclaimer flag and the vehicle count, then sets DisplayAndroidReminderSettings. On its
 * first full pass it also creates three commands that capture the notification and storage
 * services. The dismiss command stores the user's agreement, runs the refresh again so the panel
 * hides, and closes the popup stack's top page if a settings popup is open. Command properties go
 * through SetField, so bindings are notified of changes.
 */
using Ninject;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GalveTor.Popups;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveTor.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AndroidReminderSettings : StackLayout
    {
        /// <summary>
        /// Shown in the dismiss command's confirmation alert; confirming stores the flag that keeps
        /// the panel hidden on later refreshes.
        /// </summary>
        private const string DISCLAIMER_TEXT = "By closing this panel you are confirming that you have verified your device settings to enable GalveTor to send and receive reminders.\n\nIf you choose not to configure your device settings then MOT and tax reminders may not be sent or received.";
        public static readonly BindableProperty DisplayAndroidReminderSettingsProperty =
            BindableProperty.Create(
                "DisplayAndroidReminderSettings", typeof(bool), typeof(AndroidReminderSettings), default(bool), BindingMode.OneWay);
        public bool DisplayAndroidReminderSettings
        {
            get
            {
                // The platform check is applied when reading, so on other platforms this returns
                // false even after true has been set.
                return Device.RuntimePlatform.Equals("Android") && (bool)GetValue(DisplayAndroidReminderSettingsProperty);
            }
            set
            {
                SetValue(DisplayAndroidReminderSettingsProperty, value);
            }
        }

        /// <summary>
        /// Backing fields for the three commands; each stays null until a refresh reaches the
        /// command-creation step.
        /// </summary>
        private System.Windows.Input.ICommand _BatterySavingsCommand;
        public System.Windows.Input.ICommand BatterySavingsCommand
        {
            get => this._BatterySavingsCommand;
            set => SetField(ref this._BatterySavingsCommand, value);
        }

        private System.Windows.Input.ICommand _BatteryAutoStartCommand;
        public System.Windows.Input.ICommand BatteryAutoStartCommand
        {
            get => this._BatteryAutoStartCommand;
            set => SetField(ref this._BatteryAutoStartCommand, value);
        }

        private System.Windows.Input.ICommand _BatterySavingDismissCommand;
        public System.Windows.Input.ICommand BatterySavingDismissCommand
        {
            get => this._BatterySavingDismissCommand;
            set => SetField(ref this._BatterySavingDismissCommand, value);
        }

        private const string AUTO_SYNC_OPTION_USE_SERVER_VALUES = "Use Server Values";
        private const string AUTO_SYNC_OPTION_USE_ALL_GOOD_DEFAULTS = "Use Test Defaults (Hide)";
        private const string AUTO_SYNC_OPTION_USE_ALL_GOOD_DEFAULTS_NO_HIDE_AND_NO_BRAND_MATCH = "Use Test Defaults (Dont Hide + Run generics if no brand match)";
        private const string AUTO_SYNC_OPTION_USE_BAD_BRAND_INTENTS = "Use Bad Brand Intents (Dont Hide)";
        private const string AUTO_SYNC_OPTION_USE_BAD_GENERIC_INTENTS = "Bad Generic Intents (Dont Hide)";
        private const string AUTO_SYNC_OPTION_USE_ALL_BAD_INTENTS = "All Intents Bad (Dont Hide)";

        private readonly SimpleService simpleService = new SimpleService();

        public AndroidReminderSettings()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Off Android it returns at once and leaves the visibility property and commands as they
        /// are.
        /// </summary>
        public async Task RefreshAndroidReminderProperties()
        {
            if (!Device.RuntimePlatform.Equals("Android"))
            {
                return;
            }

            StandardKernel kernel = NinjectKernel.Instance.kernel;

            ISimpleLocalNotificationService notificationService = kernel.Get<ISimpleLocalNotificationService>();
            ILocalStorageService localStorageService = kernel.Get<ILocalStorageService>();
            // A null startup response gives a null config, which falls to the final else and hides
            // the panel.
            AutoStartConfig autoStartConfig = (await simpleService.GetStartupResponse(false, false))?.AutoStartConfig;

            // The stored flag defaults to false when nothing has been saved yet.
            bool disclaimerAgreed = localStorageService.getValueAsBoolean(Constants.STORAGE_KEY_FOR_BATTERY_SAVINGS_DISCLAIMER_AGREED, false).Value;

            if (autoStartConfig != null && autoStartConfig.IsEnabled)
            {
                // When no brand intents are found this returns before the commands are created, so
                // they can remain null.
                if (autoStartConfig.HideIfNoBrandIntentsFound)
                {
                    if (await notificationService.GetQtyOfBrandIntentsFound() == 0)
                    {
                        DisplayAndroidReminderSettings = false;
                        return;
                    }
                }

                // Each command is created once; its lambda keeps the service instances fetched on
                // this first pass.
                if(this.BatterySavingsCommand == null)
                {
                    this.BatterySavingsCommand =
                        new Command(async () => {
                            // The alert is awaited first, so the optimisation request starts only
                            // after the user taps OK.
                            await GalveTorApp.GetCurrentPage().DisplayAlertPopup("GalveTor", "Please ensure battery savings and optimisations are DISABLED for GalveTor", "OK", null, null);
                            notificationService.RequestIgnoreBatteryOptimisations();
                        });
                }

                if (this.BatteryAutoStartCommand == null)
                {
                    this.BatteryAutoStartCommand =
                        new Command(() => {
                            notificationService.OpenAutoStartSettings(GalveTorApp.GetCurrentPage());
                        });
                }

                if (this.BatterySavingDismissCommand == null)
                {
                    this.BatterySavingDismissCommand =
                        new Command(async () => {
                           // The block runs only when the user picks "I Confirm"; Cancel leaves
                           // everything unchanged.
                           if(await GalveTorApp.GetCurrentPage().DisplayAlertPopup("Disclamer", AndroidReminderSettings.DISCLAIMER_TEXT, "I Confirm", "Cancel", null))
                            {
                                await Task.Delay(350);
                                localStorageService.storeBoolean(Constants.STORAGE_KEY_FOR_BATTERY_SAVINGS_DISCLAIMER_AGREED, true);
                                // The flag is now true, so this refresh reaches the hiding branch
                                // and sets the visibility property to false.
                                await this.RefreshAndroidReminderProperties();

                                if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
                                {
                                    bool hasOpenedAndroidReminderSettingsPopup = false;
                                    // Scans the whole stack, so the flag is set if the settings
                                    // popup is anywhere in it, not only on top.
                                    foreach (Rg.Plugins.Popup.Pages.PopupPage page in Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack)
                                    {
                                        if (page.GetType().Equals(typeof(AndroidReminderSettingsPopup)))
                                        {
                                            hasOpenedAndroidReminderSettingsPopup = true;
                                        }
                                    }

                                    if (hasOpenedAndroidReminderSettingsPopup)
                                    {
                                        // Pops the topmost popup, whichever page that is.
                                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
                                    }
                                }
                            }
                        });
                }

                // For example, two saved vehicles and no stored agreement show the panel, while
                // zero vehicles or a stored agreement hide it.
                if (VelmeVikService.Instance.Vehicles.Count > 0 && !disclaimerAgreed)
                {
                    DisplayAndroidReminderSettings = true;
                }
                else
                {
                    DisplayAndroidReminderSettings = false;
                }
            }
            else
            {
                DisplayAndroidReminderSettings = false;
            }
        }
        /// <summary>
        /// Returns false and raises no notification when the new value equals the current one. The
        /// property name comes from the calling setter through CallerMemberName.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            // Uses the BindableObject change notification, so XAML bindings to the command
            // properties pick up the new value.
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
