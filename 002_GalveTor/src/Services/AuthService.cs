/*
 * Wraps registration, login and logout around SimpleService and keeps the current authentication
 * state as a JSON AuthResponse in local storage. ProcessAuthResponseFromServer is the only method
 * here that writes or deletes that stored entry. IsLoggedIn, getAuthCookie and GetUserId re-read
 * it through GetLastAuthResponse on every call. Successful auth or logout publishes a LoginEvent
 * on the default PubSub hub, and every non-null AuthResponse taken from a successful server reply
 * is published itself. SimpleService and StorageService are filled by Ninject property injection
 * and must be set before any call.
 */
using Newtonsoft.Json;
using GalveTor.Base;
using GalveTor.Events;
using GalveTor.Models.Entities;
using System.Net.Http;
using System.Threading.Tasks;
using Ninject;
using PubSub;
using Xamarin.Forms;
using System.Text;
using static GalveTor.Services.Logger;

namespace GalveTor.Services
{
    public class AuthService
    {
        /// <summary>
        /// Last status text logged by IsLoggedIn, kept so the same text is not logged twice in a
        /// row.
        /// </summary>
        private string LastLoggedInDebug;

        [Inject]
        public SimpleService SimpleService { get; set; }

        [Inject]
        public ILocalStorageService StorageService { get; set; }

        private readonly Hub hub = Hub.Default;

        public async Task<AuthResponse> Register(string email, string password)
        {
            return await Authorise(email, password, false);
        }

        public async Task<AuthResponse> Login(string email, string password)
        {
            return await Authorise(email, password, true);
        }

        /// <summary>
        /// Register and Login differ only in the isLogin flag. A LoginEvent is published only on
        /// success, and the response is returned either way.
        /// </summary>
        private async Task<AuthResponse> Authorise(string email, string password, bool isLogin)
        {
            AuthResponse authResponse = await SimpleService.Auth(email, password, isLogin);

            if (authResponse.Success)
            {
                hub.Publish(new LoginEvent(authResponse.IsLoggedIn));
            }

            return authResponse;
        }

        public async Task<AuthResponse> Logout()
        {
            // On success, Logout waits for the GetStartupResponse call before publishing
            // LoginEvent, so subscribers receive the event only after that request completes.
            KeyFactory keyFactory = new KeyFactory();

            AuthResponse logoutResponse = await SimpleService.Logout(keyFactory.GetGalveTorAppKey(), this);

            if (logoutResponse.Success)
            {
                await SimpleService.GetStartupResponse(true, false);

                hub.Publish(new LoginEvent(logoutResponse.IsLoggedIn));
            }

            return logoutResponse;
        }

        public async Task<BaseServerResponse> LogoutOtherDevices()
        {
            return await SimpleService.LogoutOtherDevices();
        }

        public bool IsLoggedIn()
        {
            bool result;

            StringBuilder sb = new StringBuilder($"IsLoggedIn invoked");
            AuthResponse lastAuthResponse = GetLastAuthResponse();
            if (lastAuthResponse == null)
            {
                sb.Append(" with no last auth response ");
                result = false;
            }
            else
            {
                // The user counts as logged in only if the stored flag is set and AuthExpiry
                // exists and is not earlier than now in UTC; for example, an expiry one second ago
                // gives false even when IsLoggedIn is true.
                result = lastAuthResponse.IsLoggedIn && lastAuthResponse.AuthExpiry != null &&
                       lastAuthResponse.AuthExpiry >= System.DateTime.UtcNow;
            }

            sb.Append($" IsLoggedIn:{result}");

            // The text differs between "no stored response" and "stored but false", so switching
            // between those two states is logged even though the result stays False.
            LogIfLoggedInStatusIsDifferent(sb);

            return result;
        }

        private void LogIfLoggedInStatusIsDifferent(StringBuilder sb)
        {
            string newDebugResult = sb.ToString();
            // On the first call LastLoggedInDebug is null, so the first status is always logged.
            if (!newDebugResult.Equals(LastLoggedInDebug))
            {
                Log(this, newDebugResult);
            }

            LastLoggedInDebug = newDebugResult;
        }

        /// <summary>
        /// Returns null when nothing is stored; a stored response may still hold a null cookie.
        /// </summary>
        public string getAuthCookie()
        {
            AuthResponse authResponse = GetLastAuthResponse();

            if (authResponse == null)
            {
                Log(this, "Detected NOT authenticated");
                return null;
            }

            Log(this, $"Detected pseudo:{authResponse.IsPseudo}");
            return authResponse.AuthCookie;
        }
        public string GetUserId()
        {
            // Returns an empty string, not null, when there is no stored response or no user id.
            var userId = "";

            AuthResponse authResponse = GetLastAuthResponse();

            if (authResponse != null && authResponse.UserId != null)
            {
                userId = authResponse.UserId;
                Logger.LogInfo("userId: " + userId);
            }
            else
            {
                Logger.LogError("No userId available from auth response");
            }

            return userId;
        }

        /// <summary>
        /// Reads the stored JSON on every call. A missing key gives null, and JSON that cannot be
        /// parsed is reported to AnalyticsManager and also gives null.
        /// </summary>
        public AuthResponse GetLastAuthResponse()
        {
            string json = StorageService.getValueAsString(Constants.STORAGE_KEY_FOR_AUTH_RESPONSE);

            if (json == null)
            {
                return null;
            }

            try
            {
                var localResponse = JsonConvert.DeserializeObject<AuthResponse>(json);
                return localResponse;
            }
            catch (System.Exception e)
            {
                // Only the length of the stored text goes into telemetry, for example "[redacted,
                // length 42]".
                AnalyticsManager.HandleException(Constants.EXCEPTION_SUMMARY_AUTH_PARSE_ERROR, this, e,
                   new System.Collections.Generic.Dictionary<string, string> { { "Response", "[redacted, length " + json.Length + "]" } });
                return null;
            }
        }

        /**
         * Also responsible for handling a logout
         */
        public async Task ProcessAuthResponseFromServer<T>(T result) where T : BaseServerResponse, new()
        {
            // Only AuthResponse and StartupResponse carry auth. For any other response type
            // authResponse stays null, and the success branch below does nothing.
            if (result != null)
            {
                AuthResponse authResponse = null;
                if (result is AuthResponse)
                {
                    authResponse = result as AuthResponse;
                }
                else if (result is StartupResponse)
                {
                    StartupResponse resultObj = result as StartupResponse;
                    authResponse = resultObj.Auth;

                    // This runs before the Success check, so even a failed startup reply records
                    // its revoke reason.
                    if (resultObj?.RevokePremiumIapReason != null)
                    {
                        StorageService.storeString(Constants.STORAGE_KEY_APPSTART_PREM_REVOKED_REASON, resultObj?.RevokePremiumIapReason);
                    }
                }

                if (result.Success)
                {
                    if ((result is StartupResponse) || authResponse != null)
                    {
                        // The previous stored response is read before it is overwritten, so the
                        // cookie comparison and logout detection below see the old state.
                        var lastAuthResponse = GetLastAuthResponse();

                        // A successful StartupResponse without Auth means not authenticated, so
                        // the stored auth and the garage stats are both removed.
                        if (authResponse == null)
                        {
                            Logger.Log(this, "ProcessAuthResponseFromServer Detected not authenticated (null auth) clearing storage");
                            StorageService.deleteKey(Constants.STORAGE_KEY_FOR_SUMMARY_GARAGE_STATS);
                            StorageService.deleteKey(Constants.STORAGE_KEY_FOR_AUTH_RESPONSE);
                        }
                        else
                        {
                            Logger.Log(this,
                                $"ProcessAuthResponseFromServer Detected auth pseudo:{authResponse.IsPseudo} LoggedIn:{authResponse.IsLoggedIn}");
                            StorageService.storeString(Constants.STORAGE_KEY_FOR_AUTH_RESPONSE,
                                JsonConvert.SerializeObject(authResponse));
                        }

                        string newAuthCookie = authResponse?.AuthCookie;
                        string oldAuthCookie = lastAuthResponse?.AuthCookie;

                        // Cached garage stats are dropped when there was no old cookie or the
                        // cookie changed; for example, old "abc" and new null clears them, and so
                        // does old null with any new value.
                        if (oldAuthCookie == null || !oldAuthCookie.Equals(newAuthCookie))
                        {
                            StorageService.deleteKey(Constants.STORAGE_KEY_FOR_SUMMARY_GARAGE_STATS);

                            // check that we've just logged out
                            if (lastAuthResponse != null && lastAuthResponse.IsLoggedIn && !lastAuthResponse.IsPseudo)
                            {
                                // The alert appears only when the cookie changed, a real
                                // (non-pseudo) logged-in user is now unauthenticated or logged
                                // out, and a page exists. The page is read again on the main
                                // thread before the alert is shown.
                                if (authResponse == null || !authResponse.IsLoggedIn)
                                {
                                    if (GalveTorApp.GetCurrentPage() != null)
                                    {
                                        Device.BeginInvokeOnMainThread(async () =>
                                        {
                                            BaseContentPage bcp = GalveTorApp.GetCurrentPage();

                                            Logger.Log(this, "ProcessAuthResponseFromServer Detected baseContentPage");
                                            await bcp.DisplayAlertPopup(
                                                "GalveTor",
                                                "You have successfully logged out.\n\n" +
                                                "Some features will not be available until you log in again.",
                                                "OK");
                                        });
                                    }
                                }
                            }
                        }

                        // Published on every successful processing that carries auth, whether or
                        // not the cookie changed.
                        if (authResponse != null)
                        {
                            hub.Publish<AuthResponse>(authResponse);
                            Logger.LogInfo("userId: " + authResponse.UserId);
                        }
                    }
                }
            }
        }
    }
}
