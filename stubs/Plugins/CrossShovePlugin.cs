// Stands in for the push plugin Plugin.CrossShovePlugin (with its Models and Events namespaces). There is no
// push server: RegisterDevice gives this device an id and a push token once and keeps them in the app's
// files (shove.json), and the console host hands in push messages through
// ShovePluginImplementation.DeliverPush(json), which reaches the handlers the app gave to Init.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.CrossShovePlugin.Events;
using Plugin.CrossShovePlugin.Models;

namespace Plugin.CrossShovePlugin.Models
{
    public class PushNotificationResponse
    {
        public int ExpectedNumberOfDevices { get; set; }
        public string ErrorMessage { get; set; }
    }
}

namespace Plugin.CrossShovePlugin.Events
{
    public class PushEventArgs : EventArgs
    {
        public string Title { get; set; }
        public string Message { get; set; }
    }

    public class PushDataEventArgs : PushEventArgs
    {
        public string SubTitle { get; set; }
        public bool IsLocalNotification { get; set; }
        public Dictionary<string, string> CustomData { get; set; } = new Dictionary<string, string>();
    }

    public class NativePushTokenEventArgs : EventArgs
    {
        public string Token { get; set; }
    }

    public class PermissionChangedEventArgs : EventArgs
    {
        public NotificationPermissionEnum Permission { get; set; }
        public override string ToString() => Permission.ToString();
    }

    public class DeviceIdEventArgs : EventArgs
    {
        public string DeviceId { get; set; }
    }
}

namespace Plugin.CrossShovePlugin
{
    public enum NotificationPermissionEnum { NOT_DETERMINED = 0, GRANTED = 1, DENIED = 2 }

    public interface ICrossShovePlugin
    {
        void Init(string applicationId, bool debug, Action<string> logger,
            CrossShovePlugin.OptionalPlatformContextDelegate platformContext,
            string universalRegistrationId, string serverRootBaseUrl,
            EventHandler<PushEventArgs> pushReceived,
            EventHandler<PushDataEventArgs> pushDataReceived,
            EventHandler<NativePushTokenEventArgs> nativePushTokenRefreshed,
            EventHandler<PermissionChangedEventArgs> permissionChanged,
            EventHandler<DeviceIdEventArgs> deviceIdReceived);
        Task<NotificationPermissionEnum> RegisterDevice();
        Task<NotificationPermissionEnum> HasPushPermission();
        string GetPlatformPushProtocol();
    }

    public static class CrossShovePlugin
    {
        public delegate object OptionalPlatformContextDelegate();

        public static ICrossShovePlugin Current => ShovePluginImplementation.Instance;

        public static bool IsSupported => true;

        public static string GetDeviceId() => ShovePluginImplementation.Instance.Registration?.DeviceId;

        public static string GetPlatformPushToken() => ShovePluginImplementation.Instance.Registration?.Token;

        public static Task OverrideShoveBaseUrl(string serverRootBaseUrl)
        {
            ShovePluginImplementation.Instance.ServerRootBaseUrl = serverRootBaseUrl;
            ShovePluginImplementation.Instance.Log("Shove base url now " + serverRootBaseUrl);
            return Task.CompletedTask;
        }

        // The test push goes straight to this device's handlers (there is no push server).
        public static Task<PushNotificationResponse> SendTestPushMessage()
        {
            var plugin = ShovePluginImplementation.Instance;
            if (plugin.Registration == null)
                return Task.FromResult(new PushNotificationResponse { ExpectedNumberOfDevices = 0, ErrorMessage = "This device is not registered for push" });
            plugin.DeliverPush("{\"title\":\"Test\",\"message\":\"Test push message\"}");
            return Task.FromResult(new PushNotificationResponse { ExpectedNumberOfDevices = 1 });
        }
    }

    public class ShovePluginImplementation : ICrossShovePlugin
    {
        internal static ShovePluginImplementation Instance { get; } = new ShovePluginImplementation();

        /// <summary>Completed by the activity when the notification-permission request (code 1000) returns.</summary>
        public static TaskCompletionSource<Android.Content.PM.Permission[]> Android13NotificationPermissionTaskCompletion { get; set; }

        internal class DeviceRegistration
        {
            public string DeviceId { get; set; }
            public string Token { get; set; }
        }

        Action<string> logger;
        CrossShovePlugin.OptionalPlatformContextDelegate platformContext;
        EventHandler<PushEventArgs> pushReceived;
        EventHandler<PushDataEventArgs> pushDataReceived;
        EventHandler<NativePushTokenEventArgs> nativePushTokenRefreshed;
        EventHandler<PermissionChangedEventArgs> permissionChanged;
        EventHandler<DeviceIdEventArgs> deviceIdReceived;
        DeviceRegistration registration;

        internal string ServerRootBaseUrl { get; set; }

        static string RegistrationFile => Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "shove.json");

        internal DeviceRegistration Registration
        {
            get
            {
                if (registration == null && File.Exists(RegistrationFile))
                    registration = JsonConvert.DeserializeObject<DeviceRegistration>(File.ReadAllText(RegistrationFile));
                return registration;
            }
        }

        internal void Log(string message) => logger?.Invoke(message);

        public void Init(string applicationId, bool debug, Action<string> logger,
            CrossShovePlugin.OptionalPlatformContextDelegate platformContext,
            string universalRegistrationId, string serverRootBaseUrl,
            EventHandler<PushEventArgs> pushReceived,
            EventHandler<PushDataEventArgs> pushDataReceived,
            EventHandler<NativePushTokenEventArgs> nativePushTokenRefreshed,
            EventHandler<PermissionChangedEventArgs> permissionChanged,
            EventHandler<DeviceIdEventArgs> deviceIdReceived)
        {
            this.logger = logger;
            this.platformContext = platformContext;
            ServerRootBaseUrl = serverRootBaseUrl;
            this.pushReceived = pushReceived;
            this.pushDataReceived = pushDataReceived;
            this.nativePushTokenRefreshed = nativePushTokenRefreshed;
            this.permissionChanged = permissionChanged;
            this.deviceIdReceived = deviceIdReceived;
            Log("Shove initialised app:" + applicationId + " server:" + serverRootBaseUrl + " registered:" + (Registration != null));
        }

        // Notifications are allowed on this device; registering keeps the device id and token it got first.
        public Task<NotificationPermissionEnum> RegisterDevice()
        {
            if (Registration == null)
            {
                registration = new DeviceRegistration { DeviceId = Guid.NewGuid().ToString("N"), Token = Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N") };
                File.WriteAllText(RegistrationFile, JsonConvert.SerializeObject(registration));
                permissionChanged?.Invoke(this, new PermissionChangedEventArgs { Permission = NotificationPermissionEnum.GRANTED });
                nativePushTokenRefreshed?.Invoke(this, new NativePushTokenEventArgs { Token = registration.Token });
            }
            deviceIdReceived?.Invoke(this, new DeviceIdEventArgs { DeviceId = registration.DeviceId });
            return Task.FromResult(NotificationPermissionEnum.GRANTED);
        }

        public Task<NotificationPermissionEnum> HasPushPermission() =>
            Task.FromResult(Registration != null ? NotificationPermissionEnum.GRANTED : NotificationPermissionEnum.NOT_DETERMINED);

        public string GetPlatformPushProtocol() => "FCM";

        /// <summary>
        /// Host seam: a push message arrives for this device. json: {"title":..,"message":..,"subtitle":..,
        /// "data":{key:value,..}}; any other top-level property is custom data too. A message with custom data
        /// goes to the app's data handler, one without to its plain handler. Returns false (and drops the
        /// message) when the device is not registered or the app has not called Init.
        /// </summary>
        public bool DeliverPush(string json)
        {
            if (Registration == null || pushReceived == null)
            {
                Console.WriteLine("[push] dropped (device not registered for push): " + json);
                return false;
            }
            var obj = JObject.Parse(json);
            var data = new Dictionary<string, string>();
            foreach (var p in obj.Properties())
            {
                if (p.Name == "data" && p.Value is JObject inner)
                    foreach (var d in inner.Properties()) data[d.Name] = ToText(d.Value);
                else if (p.Name != "title" && p.Name != "message" && p.Name != "subtitle")
                    data[p.Name] = ToText(p.Value);
            }
            Raise((string)obj["title"], (string)obj["message"], (string)obj["subtitle"], data);
            return true;
        }

        static string ToText(JToken token) => token.Type == JTokenType.String ? (string)token : token.ToString(Formatting.None);

        /// <summary>The user opened a push notification: its extras reach the app's data handler.</summary>
        public void OnNewIntent(Android.App.Activity activity, Android.Content.Intent intent)
        {
            var extras = intent?.Extras;
            if (extras == null)
                return;
            var data = extras.KeySet().Where(k => k != "Shove_HasData" && k != "title" && k != "message" && k != "subtitle")
                .ToDictionary(k => k, k => extras.GetString(k));
            Raise(extras.GetString("title"), extras.GetString("message"), extras.GetString("subtitle"), data);
        }

        void Raise(string title, string message, string subTitle, Dictionary<string, string> data)
        {
            Log("Shove push arrived title:" + title);
            if (data.Count == 0 && subTitle == null)
                pushReceived?.Invoke(this, new PushEventArgs { Title = title, Message = message });
            else
                pushDataReceived?.Invoke(this, new PushDataEventArgs { Title = title, Message = message, SubTitle = subTitle, CustomData = data });
        }
    }
}
