// Stands in for Microsoft.AppCenter (AppCenter, AppCenterLog), Microsoft.AppCenter.Analytics and
// Microsoft.AppCenter.Crashes: nothing is sent anywhere; what they receive is written to standard error
// ("[AppCenter] ..."), and AppCenterLog.Written lets a host or the app's logger hook those lines.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static bool Configured { get; private set; }

        /// <summary>
        /// The appSecret is ignored here, whereas App Center uses it to identify the app.
        /// </summary>
        public static void Start(string appSecret, params Type[] services)
        {
            Configured = true;
            AppCenterLog.Info("AppCenter", "Start services:" + string.Join(",", services.Select(s => s.Name)));
        }
    }

    public static class AppCenterLog
    {
        /// <summary>Every line the stand-in writes, for a host or logger to hook.</summary>
        public static event Action<string> Written;

        public static void Info(string tag, string message)
        {
            var line = "[AppCenter] " + tag + ": " + message;
            Console.Error.WriteLine(line);
            Written?.Invoke(line);
        }

        internal static string Format(IDictionary<string, string> properties) =>
            properties == null ? "" : " {" + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value)) + "}";
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            AppCenterLog.Info("Analytics", name + AppCenterLog.Format(properties));
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    using Microsoft.AppCenter.Models;

    public enum UserConfirmation { DontSend = 0, Send = 1, AlwaysSend = 2 }

    public class AndroidErrorDetails
    {
        public string ThreadName { get; set; }
    }

    public class ErrorReport
    {
        public DateTimeOffset AppStartTime { get; set; }
        public DateTimeOffset AppErrorTime { get; set; }
        public Device Device { get; set; }
        public string StackTrace { get; set; }
        public AndroidErrorDetails AndroidDetails { get; set; }
    }

    public class SendingErrorReportEventArgs : EventArgs
    {
        public ErrorReport Report { get; set; }
    }

    public class SentErrorReportEventArgs : EventArgs
    {
        public ErrorReport Report { get; set; }
    }

    public class FailedToSendErrorReportEventArgs : EventArgs
    {
        public ErrorReport Report { get; set; }
        public object Exception { get; set; }
    }

    public class ErrorAttachmentLog
    {
        public string ContentType { get; private set; }
        public string FileName { get; private set; }
        public string Text { get; private set; }

        public static ErrorAttachmentLog AttachmentWithText(string text, string fileName) =>
            new ErrorAttachmentLog { Text = text, FileName = fileName, ContentType = "text/plain" };
    }

    public delegate void SendingErrorReportEventHandler(object sender, SendingErrorReportEventArgs e);
    public delegate void SentErrorReportEventHandler(object sender, SentErrorReportEventArgs e);
    public delegate void FailedToSendErrorReportEventHandler(object sender, FailedToSendErrorReportEventArgs e);
    public delegate bool ShouldProcessErrorReportCallback(ErrorReport report);
    public delegate bool ShouldAwaitUserConfirmationCallback();
    public delegate IEnumerable<ErrorAttachmentLog> GetErrorAttachmentsCallback(ErrorReport report);

    // No crash report is ever sent here, so the report events and callbacks are kept but never raised.
    public static class Crashes
    {
        public static event SendingErrorReportEventHandler SendingErrorReport;
        public static event SentErrorReportEventHandler SentErrorReport;
        public static event FailedToSendErrorReportEventHandler FailedToSendErrorReport;
        public static ShouldProcessErrorReportCallback ShouldProcessErrorReport;
        public static ShouldAwaitUserConfirmationCallback ShouldAwaitUserConfirmation;
        public static GetErrorAttachmentsCallback GetErrorAttachments;

        /// <summary>
        /// Always false, since no crash is recorded here; App Center's version reports whether the
        /// previous session crashed.
        /// </summary>
        public static Task<bool> HasCrashedInLastSessionAsync() => Task.FromResult(false);

        /// <summary>
        /// Only logs the answer; App Center uses it to send or discard the pending crash reports.
        /// </summary>
        public static void NotifyUserConfirmation(UserConfirmation confirmation)
        {
            AppCenterLog.Info("Crashes", "User confirmation: " + confirmation);
        }

        /// <summary>
        /// The attachments are ignored here; App Center sends them with the error report.
        /// </summary>
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null, params ErrorAttachmentLog[] attachments)
        {
            AppCenterLog.Info("Crashes", "TrackError " + exception?.GetType().Name + ": " + exception?.Message + AppCenterLog.Format(properties));
        }
    }
}

namespace Microsoft.AppCenter.Models
{
    // Kept out of the Microsoft.AppCenter namespace so that it does not clash with Xamarin.Forms.Device.
    public class Device
    {
        public string AppBuild { get; set; }
        public string AppVersion { get; set; }
        public string CarrierName { get; set; }
        public string Model { get; set; }
        public string OemName { get; set; }
        public int? OsApiLevel { get; set; }
        public string OsBuild { get; set; }
        public string OsName { get; set; }
        public string OsVersion { get; set; }
    }
}
