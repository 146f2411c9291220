using System;
using PubSub;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using GalveTor.Services;


namespace GalveTor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BackupRestorePage : BaseContentPage
    {
        BackupService BackupService; // Service to handle the backup and restore
        ILocalStorageService localStorageService;

        private string _UserLogin;
        private bool _HaveBackupDateTime;
        private string _LastBackupString;
        private string _AutoBackupEnablementText;
        
        public string UserLogin
        {
            get { return _UserLogin; }
            set { SetField(ref _UserLogin, value); }
        }

        public bool HaveBackupDateTime
        {
            get { return _HaveBackupDateTime; }
            set { SetField(ref _HaveBackupDateTime, value); }
        }

        public string LastBackupString
        {
            get { return _LastBackupString; }
            set { SetField(ref _LastBackupString, value); }
        }

        public string AutoBackupEnablementText
        {
            get { return _AutoBackupEnablementText; }
            set { SetField(ref _AutoBackupEnablementText, value); }
        }

        public BackupRestorePage(string _userLogin, BackupService _backupService, ILocalStorageService _localStorageService)
        {
            if (Device.RuntimePlatform.Equals(Device.Android))
            {
                this.Title = "My Account";
            }

            // Set the member variables from the constructor parameters
            UserLogin = _userLogin;
            BackupService = _backupService;
            this.localStorageService = _localStorageService;
            InitializeComponent();
            BindingContext = this; // Enables data binding from xaml to updateable local properties defined in this class

            // Set the state of the Auto Backup switch from the saved setting
            SwitchAutoBackup.IsToggled = UserSettingsService.Instance.UserSettings.GarageAutoBackup;
            UpdateAutoBackupEnablementText();
        }

        private void UpdateAutoBackupEnablementText()
        {
            if (SwitchAutoBackup.IsToggled)
            {
                AutoBackupEnablementText = "Enabled";
            }
            else
            {
                AutoBackupEnablementText = "Disabled";
            }
        }

        // Load for display the last backup date/time string, if present
        protected override void OnAppearing()
        {
            base.OnAppearing();
            
            LoadLastBackupDateTime();
        }

        public void LoadLastBackupDateTime()
        {
            // When the page appears, check for a previously saved backup status
            string savedBackupString = localStorageService.getValueAsString(Constants.STORAGE_KEY_FOR_LAST_BACKUP_TIME, null);
            if (savedBackupString != null)
            {
                if (DateTime.TryParse(savedBackupString, out DateTime LastBackupDateTime))
                {
                    // We have a backup date/time string
                    HaveBackupDateTime = true;
                    LastBackupString = "Last backup: " + LastBackupDateTime.ToLocalTime().ToString("dd MMM yyyy a\\t HH:mm");
                }
                else
                {
                    // No backup string
                    HaveBackupDateTime = false;
                }
            }
            else
            {
                // No backup string
                HaveBackupDateTime = false;
            }
        }

        // Event handler for the backup button click
        async void HandleBackupClicked(object sender, EventArgs e)
        {
            string AnalyticResult = "Unknown";

            if (VelmeVikService.Instance.Vehicles.Count > 0)
            {
                if (await HasNetworkConnection())
                {
                    // Show a confirmation alert before overwriting the backup
                    bool confirmBackup = await DisplayAlertPopup("GalveTor", "Are you sure you want to backup all vehicle data?" + "\n\n" + "This action will overwrite any previously saved backups", "OK", "Cancel");
                    if (confirmBackup)
                    {
                        // Perform the backup
                        string errorResult = await BackupService.BackupGarage(this);
                        if (errorResult == null)
                        {
                            // Save the current backup date/time
                            DateTime LastBackupDateTime = DateTime.UtcNow;
                            VelmeVikService.Instance.StoreBackupMetadata(LastBackupDateTime, null);
                            // Note - Utc time is used here since it will be converted to local time on the server
                            LastBackupString = "Last backup: " + LastBackupDateTime.ToLocalTime().ToString("dd MMM yyyy a\\t HH:mm");
                            HaveBackupDateTime = true;

                            AnalyticResult = "Success";
                            // Show a success alert to the user
                            await DisplayAlertPopup("GalveTor", "Garage backup successful", "OK");
                        }
                        else
                        {
                            AnalyticResult = "Error";
                            AlertSendEmail("GalveTor", errorResult, "User Account Support", "User email: " + UserLogin + "\nServer response: " + errorResult, true);
                        }
                    }
                }
                else // No Network
                {
                    AnalyticResult = "No internet";
                }
            }
            else // No local vehicle data
            {
                AnalyticResult = "No vehicles to backup";
                await DisplayAlertPopup("GalveTor", "There are no vehicles saved in the garage to backup", "OK");
            }

            AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_PROFILE_BACKUP_GARAGE_CLICKED, new Dictionary<string, string>()
            {
                {"Result", AnalyticResult}
            });
        }

        // Event handler for the restore button click
        async void HandleRestoreClicked(object sender, EventArgs e)
        {
            string AnalyticResult = "Unknown";

            if (await HasNetworkConnection())
            {
                bool confirmRestore = await DisplayAlertPopup("GalveTor", "Are you sure you want to restore vehicle data from the last saved backup?" + "\n\n" + "This action will overwrite all vehicle data stored on this device", "OK", "Cancel");
                if(confirmRestore)
                {
                    // Perform the restore
                    string errorResult = await BackupService.RestoreGarage(this);
                    if (errorResult == null)
                    {
                        // Save the current backup date/time
                        DateTime LastBackupDateTime = DateTime.UtcNow; // Note Utc time will be converted to local time on the server
                        VelmeVikService.Instance.StoreBackupMetadata(LastBackupDateTime, null);

                        await DisplayAlertPopup("GalveTor", "Restore from backup successful", "OK");

                        AnalyticResult = "Success";

                        // Tell the garage page to check for the need to walk the user through setting up notifications
                        hub.Publish(new NotificationPermissionCheckRequiredEvent());
                    }
                    else
                    {
                        AnalyticResult = "Error";
                        AlertSendEmail("GalveTor", errorResult, "User Account Support", "User email: " + UserLogin + "\nServer response: " + errorResult, false);
                    }
                }
            }
            else // No Network
            {
                AnalyticResult = "No internet";
            }

            AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_PROFILE_RESTORE_GARAGE_CLICKED, new Dictionary<string, string>()
            {
                {"Result", AnalyticResult}
            });
        }

        private void SwitchToggledAutoBackup(object sender, ToggledEventArgs e)
        {
            // Log the backup setting change
            AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_GARAGE_SETTING_CHANGED, new Dictionary<string, string>()
            {
                {"Why", "Auto Backup:" + SwitchAutoBackup.IsToggled.ToString() }
            });

            // Update the user settings
            UserSettingsService.Instance.SetGarageAutoBackup(SwitchAutoBackup.IsToggled);
            // update the label text
            UpdateAutoBackupEnablementText();
        }
    }
}
