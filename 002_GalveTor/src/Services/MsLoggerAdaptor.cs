/*
 * Adapts Microsoft.Extensions.Logging's ILogger to the app's Logger so library log output lands in
 * the same console and file logs. Every level is reported enabled and scopes are accepted but
 * ignored.
 */
using System;
using Microsoft.Extensions.Logging;

namespace GalveTor.Services
{
    public class MsLoggerAdaptor : Microsoft.Extensions.Logging.ILogger
    {
        public MsLoggerAdaptor()
        {
        }

        public IDisposable BeginScope<TState>(TState state)
        {
            return new NoopDisposable();
        }

        public bool IsEnabled(LogLevel logLevel)
        {
            // Returning true for every level means all library messages, whatever their level, are
            // forwarded.
            return true;
        }

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            // Level and event id are not written; only the formatted text is. With no formatter,
            // an empty message is still logged under this adaptor's name.
            string logMessage = String.Empty;

            if(formatter != null)
            {
                logMessage += formatter(state, exception);
            }

            // Log it as we need it logged along with our app logs
            GalveTor.Services.Logger.Log(this, logMessage);
        }

        /// <summary>
        /// Lets callers wrap code in using-blocks on BeginScope without any scope state being kept.
        /// </summary>
        private class NoopDisposable : IDisposable
        {
            public void Dispose()
            {
            }
        }
    }
}
