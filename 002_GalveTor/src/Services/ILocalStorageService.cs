namespace GalveTor
{
    /// <summary>
    /// The app's key/value settings store (the platform head binds an implementation).
    /// </summary>
    public interface ILocalStorageService
    {
        void storeString(string key, string value);

        void storeBoolean(string key, bool value);

        void storeInt(string key, int value);

        string getValueAsString(string key, string defaultValue = null);

        bool? getValueAsBoolean(string key, bool? defaultValue = null);

        int getValueAsInt(string key, int defaultValue);

        void deleteKey(string key);
    }
}
