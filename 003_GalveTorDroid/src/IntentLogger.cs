using Android.Content;
using GalveTor.Services;

namespace GalveTor.Droid
{
    /// <summary>
    /// Logs a message together with an intent's action, data and extras.
    /// </summary>
    public static class IntentLogger
    {
        public static void Log(string message, Intent intent)
        {
            if (intent == null)
            {
                Logger.Log(typeof(IntentLogger), message + " intent:null");
                return;
            }
            var extras = intent.Extras == null ? "none" : intent.Extras.ToString();
            Logger.Log(typeof(IntentLogger), $"{message} action:{intent.Action} data:{intent.DataString} extras:{extras}");
        }
    }
}
