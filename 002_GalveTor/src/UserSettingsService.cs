/*
 * Keeps one process-wide settings object and stores it as JSON through a local storage service.
 * Initalise must be called first, because both loading and saving use the storage service it sets.
 * LoadUserSettings applies defaults, then replaces the object with the stored copy if one is
 * found. Each setter changes one field and then saves the whole object.
 */
using System;
using Newtonsoft.Json;

namespace GalveTor
{
    public class UserSettingsService : BaseBindableObject
    {
        #region "Members"

        UserSettingsModel _UserSettings = new UserSettingsModel();
        ILocalStorageService localStorageService;

        #endregion "Members"

        #region "Constructors"

        /// <summary>
        /// Lazy creates the single instance the first time Instance is read, and its default mode
        /// makes that creation thread-safe.
        /// </summary>
        static readonly Lazy<UserSettingsService> lazy =
        new Lazy<UserSettingsService>(() => new UserSettingsService());

        public static UserSettingsService Instance => lazy.Value;

        #endregion "Constructors"

        #region "Accessors"

        public UserSettingsModel UserSettings
        {
            get { return _UserSettings; }
            set { SetField(ref _UserSettings, value); }
        }

        #endregion

        #region "Methods"

        public void Initalise(ILocalStorageService localStorageService)
        {
            this.localStorageService = localStorageService;
        }

        public UserSettingsModel LoadUserSettings()
        {
            // Defaults go on the current object first, so it is what gets returned when nothing is
            // stored or reading fails.
            UserSettings.SetDefaultSettings();

            try
            {
                string json = localStorageService.getValueAsString(Constants.STORAGE_KEY_FOR_USER_SETTINGS);

                if(json != null)
                {
                    UserSettingsModel _userSettings = JsonConvert.DeserializeObject<UserSettingsModel>(json);

                    // The stored copy replaces the defaulted object outright rather than being
                    // merged into it.
                    UserSettings = _userSettings;
                }
            }
            catch(Exception e)
            {
                // Failures are reported and swallowed, so callers still get a settings object.
                Services.AnalyticsManager.HandleException(Constants.EXCEPTION_SUMMARY_UNABLE_TO_LOAD_USER_SETTINGS, this, e);
            }

            return UserSettings;
        }

        public void SaveUserSettings()
        {
            // The whole object is written under one key, overwriting the previous copy.
            localStorageService.storeString(Constants.STORAGE_KEY_FOR_USER_SETTINGS, JsonConvert.SerializeObject(UserSettings));
        }

        public void SetGarageView(UserSettingsModel.GarageViewEnum _view)
        {
            // Saving straight after the change keeps stored settings in step with memory.
            UserSettings.GarageView = _view;
            SaveUserSettings();
        }

        public void SetGarageSort(UserSettingsModel.GarageSortEnum _sort)
        {
            UserSettings.GarageSort = _sort;
            SaveUserSettings();
        }

        public void SetAutoUpdate(bool _value)
        {
            UserSettings.AutoUpdate = _value;
            SaveUserSettings();
        }

        public void SetAutoSetReminders(bool _value)
        {
            UserSettings.AutoSetReminders = _value;
            SaveUserSettings();
        }

        public void SetDisplayGarageSearch(bool _value)
        {
            UserSettings.DisplayGarageSearch = _value;
            SaveUserSettings();
        }

        public void SetGarageAutoBackup(bool _value)
        {
            UserSettings.GarageAutoBackup = _value;
            SaveUserSettings();
        }

        #endregion
    }
}
