/*
 * Routes FFImageLoading's mini-logger errors into the app log with an "FFImage ERROR" prefix;
 * debug messages are discarded.
 */
using System;
using FFImageLoading.Helpers;

namespace GalveTor.Services
{
    public class CustomFFImageLogger : IMiniLogger
    {
        public CustomFFImageLogger()
        {
        }

        public void Debug(string message)
        {
        }

        public void Error(string errorMessage)
        {
            GalveTor.Services.Logger.Log(this, "FFImage ERROR " + errorMessage);
        }

        public void Error(string errorMessage, Exception ex)
        {
            // With an exception, the exception's stack trace is appended rather than its message.
            GalveTor.Services.Logger.Log(this, "FFImage ERROR " + errorMessage + " ex:"+ex.StackTrace);
        }
    }
}
