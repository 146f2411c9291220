/*
 * Stores string, boolean and int settings under string keys in one private SharedPreferences file,
 * which is fetched again on every call. Writes go through Apply, so they are queued rather than
 * waited on.
 */
using Android.App;
using Android.Content;

namespace GalveTor.Droid
{
    /// <summary>
    /// The app's key/value settings kept in the application's SharedPreferences.
    /// </summary>
    public class LocalStorageServiceAndroid : ILocalStorageService
    {
        public const string PreferencesName = "GalveTor";

        ISharedPreferences Prefs => Application.Context.GetSharedPreferences(PreferencesName, FileCreationMode.Private);

        public void storeString(string key, string value) => Prefs.Edit().PutString(key, value).Apply();

        public void storeBoolean(string key, bool value) => Prefs.Edit().PutBoolean(key, value).Apply();

        public void storeInt(string key, int value) => Prefs.Edit().PutInt(key, value).Apply();

        public string getValueAsString(string key, string defaultValue = null) => Prefs.GetString(key, defaultValue);

        /// <summary>
        /// Contains is checked first so that a missing key returns the nullable default (null
        /// unless one is given) instead of false. The false passed to GetBoolean is never returned.
        /// </summary>
        public bool? getValueAsBoolean(string key, bool? defaultValue = null) => Prefs.Contains(key) ? Prefs.GetBoolean(key, false) : defaultValue;

        public int getValueAsInt(string key, int defaultValue) => Prefs.GetInt(key, defaultValue);

        public void deleteKey(string key) => Prefs.Edit().Remove(key).Apply();
    }
}
