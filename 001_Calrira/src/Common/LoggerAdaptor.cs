/*
 * Adapts a Microsoft.Extensions.Logging logger to the library's own ILogger interface. Each call
 * adds the calling file name, member and line to the message before passing it on. The caller-info
 * attributes fill those values in at each call site, so callers pass only the text and an optional
 * exception.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Logging;

namespace Calrira.Common
{
    internal class LoggerAdaptor : ILogger
    {
        private Microsoft.Extensions.Logging.ILogger logger;

        public LoggerAdaptor(Microsoft.Extensions.Logging.ILogger logger)
        {
            this.logger = logger;
        }

        private string ToMessage(string logMessage, Exception exception, string memberName, string sourceFilePath, int sourceLineNumber)
        {
            string fileName = Path.GetFileNameWithoutExtension(sourceFilePath);
            string message = $"{fileName}.{memberName}()@{sourceLineNumber}";
            if (exception != null) message += " - " + exception.StackTrace;
            message += " - " + logMessage;
            return message;
        }
        public void LogDebug(string logMessage, Exception exception = null, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            logger.LogDebug(ToMessage(logMessage, exception, memberName, sourceFilePath, sourceLineNumber));
        }

        public void LogInformation(string logMessage, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            logger.LogInformation(ToMessage(logMessage, null, memberName, sourceFilePath, sourceLineNumber));
        }

        public void LogError(string logMessage, Exception exception = null, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            logger.LogError(ToMessage(logMessage, exception, memberName, sourceFilePath, sourceLineNumber));
        }
    }

}
