/*
 * Routes each call the app makes to its backend REST service through one generic method,
 * PerformGenericHttp. That method adds a tick-count query parameter, refreshes cookies and the
 * user agent, sends the request on one shared HttpClient, deserializes the JSON body into a
 * BaseServerResponse subtype and passes the result to AuthService. Request failures do not surface
 * as exceptions. They come back as a response with Success false and a ServiceMessage, after being
 * logged and reported to AnalyticsManager. The endpoint methods mostly build a URL or body and
 * call the generic method. Static fields hold the client, cookies, user-agent flag, startup
 * response and a small response cache, so every instance shares them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using Plugin.DeviceInfo; 
using GalveTor.Base;
using GalveTor.Models;
using GalveTor.Models.Entities;
using GalveTor.Models.VDM.VehicleChecks;
using GalveTor.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using PCLStorage;
using Newtonsoft.Json;
using System.Threading;
using Ninject;
using GalveTor.Services.InternetConnectivity;

namespace GalveTor {
    /// <summary>
    /// Each instance resolves its own services from the Ninject kernel, but all HTTP state lives in
    /// static fields. That state is the client, the handler and cookie container, the last cookie
    /// inputs, the cached startup response and the response cache. Creating many SimpleService
    /// objects therefore still sends everything through a single client, one cookie jar and one
    /// cache.
    /// </summary>
    public class SimpleService {


        /// <summary>
        /// PerformGenericHttp compares its method argument to these values with string.Equals, so
        /// the match is exact and case-sensitive. For example, passing "get" instead of GET reaches
        /// the final else branch and throws "Unexpected method:get". The catch in
        /// PerformGenericHttp turns that into a failure response rather than letting it escape.
        /// </summary>
        public static readonly String GET = "GET";
        public static readonly String PUT = "PUT";
        public static readonly String POST = "POST";
        public static readonly String DELETE = "DELETE";

        /// <summary>
        /// The constructor fills these from the Ninject kernel. authService is given every response
        /// PerformGenericHttp produces without throwing, and it also supplies the auth cookie that
        /// ProcessCookies places in the container.
        /// </summary>
        private AuthService authService;
        private IFeatureService featureService;
        private ILocalStorageService storageService;

        // Used to track cookies changes, as we can't replace the container
        private static string lastAuthCookie;
        /// <summary>
        /// Together with lastAuthCookie, this records the inputs used the last time cookies were
        /// written. ProcessCookies rewrites the cookie set only when one of them differs from the
        /// current value, so switching Constants.BASE_SERVICE_URL to another server also rebuilds
        /// the cookies for the new host.
        /// </summary>
        private static string lastBaseServiceUrl;
        /// <summary>
        /// Set to true before the user agent is attempted, so the attempt happens at most once per
        /// process even if adding the headers fails.
        /// </summary>
        private static bool alreadyAttemptedSettingUserAgent;

        /// <summary>
        /// Holds the last appStart result for the process. GetStartupResponse returns it without a
        /// network call unless it is null or a refresh is forced. It is replaced by whatever the
        /// request returns, including a failed response.
        /// </summary>
        static StartupResponse lastStartupResponse = null;
        /// <summary>
        /// The counts 1 and 1 make this a mutex, so only one GetStartupResponse call at a time can
        /// check or refresh lastStartupResponse.
        /// </summary>
        static SemaphoreSlim startupResponseSemaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// The single cookie jar, wired into the shared handler below. ProcessCookies writes the
        /// app and auth cookies here, keyed by Constants.BASE_SERVICE_URL, and the handler attaches
        /// them to matching requests.
        /// </summary>
        static CookieContainer cookieContainer = new CookieContainer();
        static HttpClientHandler handler = new HttpClientHandler()
        {
            CookieContainer = cookieContainer
        };
        /// <summary>
        /// Created by the first constructor that finds it null and reused afterwards. Its
        /// DefaultRequestHeaders therefore carry the user agent that ProcessCookies adds once, to
        /// every later request.
        /// </summary>
        static HttpClient client = null;

        /// <summary>
        /// A response cache created by the first constructor. Only the app-start key is registered
        /// with a time span, of Constants.HTTP_CACHE_TTL_SECONDS seconds. PerformGenericHttp reads
        /// and writes it through the optional requestCacheKey argument, which only
        /// GetStartupResponse passes.
        /// </summary>
        private static ObjectCache httpCache;

        /// <summary>
        /// Resolves the three services on every construction. The shared client and cache are
        /// created only when still null, so later instances reuse the first ones.
        /// </summary>
        public SimpleService()
        {

            var kernel = NinjectKernel.Instance.kernel;
            authService = kernel.Get<AuthService>();
            featureService = kernel.Get<IFeatureService>();
            storageService = kernel.Get<ILocalStorageService>();

            if (client == null)
            {
                client = new HttpClient(handler);
            }

            if (httpCache == null) {
                httpCache = new ObjectCache(Constants.HTTP_CACHE_NAME, new List<(string, TimeSpan)>(){
                    (Constants.HTTP_CACHE_REQUEST_APP_START, TimeSpan.FromSeconds(Constants.HTTP_CACHE_TTL_SECONDS))
                });
            }
        }


        /// <summary>
        /// Removes the cached app-start response from httpCache. Without this, a GetStartupResponse
        /// call with forceUpdate true can still be answered from httpCache instead of the network.
        /// Clearing it does not reset lastStartupResponse, so a call without forceUpdate still
        /// returns that value.
        /// </summary>
        public void ClearStartupResponseCache(){
            httpCache.FlushEntry(Constants.HTTP_CACHE_REQUEST_APP_START);
        }


        /// <summary>
        /// Sends one request and always tries to return a T. It follows the cache lookup, cookie
        /// refresh, send, deserialize, auth processing and cache store steps in that order. Any
        /// exception in the try block is converted by ConvertExceptionToResponse into a T with
        /// Success false. errorPrefixOverride becomes the start of that ServiceMessage. When
        /// loggingResponse is true, the raw body is logged even for successful calls.
        /// </summary>
        public async Task<T> PerformGenericHttp<T>(string url, HttpContent content, string method, bool loggingResponse, string errorPrefixOverride, bool includeInnerException, string requestCacheKey = null) where T : BaseServerResponse, new()
        {

            // When httpCache yields an entry for requestCacheKey, it is returned immediately. No
            // URL change, cookie refresh, network call or auth processing happens for that call.
            if (httpCache.TryGetEntry<T>(requestCacheKey, out var cachedResponse)) {
                return cachedResponse;
            }

            // Appends the current tick count as an extra query parameter so repeated calls to one
            // endpoint use different URLs. For example, ".../rest/garage?appid=A" becomes
            // ".../rest/garage?appid=A&_ =" plus the ticks, and a URL with no "?" gets "?_ ="
            // instead. The changed URL is also what appears in logs and analytics.
            long ticks = DateTime.Now.Ticks;
            url += url.Contains("?") ? string.Format("&_ ={0}", ticks) : string.Format("?_ ={0}", ticks);
            string loggingPrefix = method + " url:" + url;
            string httpResponse = null;
            HttpResponseMessage responseMessage = null;
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            try
            {

                // Cookies and the user agent must be up to date before the request is created. The
                // handler reads the cookie container at send time, so this await has to come
                // before any client call.
                await ProcessCookies();

                // This empty list is used only when POST or PUT is given null content, which then
                // sends an empty form-encoded body instead of no body.
                List<KeyValuePair<string, string>> namedValues = new List<KeyValuePair<string, string>> { };
                Task<HttpResponseMessage> responseTask = null;

                // Only POST and PUT send content. The GET and DELETE branches ignore the content
                // argument, so the empty JSON payloads that many GET callers build are never
                // transmitted.
                if (POST.Equals(method))
                {
                    responseTask = client.PostAsync(url, content ?? new FormUrlEncodedContent(namedValues));
                }
                else if (PUT.Equals(method))
                {
                    responseTask = client.PutAsync(url, content ?? new FormUrlEncodedContent(namedValues));
                }
                else if (GET.Equals(method))
                {
                    responseTask = client.GetAsync(url);
                }
                else if (DELETE.Equals(method))
                {
                    responseTask = client.DeleteAsync(url);
                }
                else
                {
                    throw new Exception("Unexpected method:" + method);
                }

                T response = default(T);

                // The continuation looks at the finished send task. On a fault it logs each
                // flattened inner exception and builds the failure response directly, leaving
                // responseMessage null so the body-reading step below is skipped. On success it
                // captures the HttpResponseMessage in the outer variable for the code after the
                // await.
                await responseTask.ContinueWith((t) =>
                {

                    if (t.IsFaulted)
                    {
                        foreach (Exception innerEx in t.Exception.Flatten().InnerExceptions)
                        {
                            Logger.Log(this, innerEx.Message);
                        }
                        response = ConvertExceptionToResponse<T>(url, method, errorPrefixOverride, loggingPrefix, httpResponse, responseMessage, t.Exception, stopwatch);

                        // Documentation says "Do not access the Result property if the task has faulted. Instead, 
                        // access the Exception property to find out which exception caused the faulted state."
                        return;
                    }

                    // Reading Result on a cancelled task, such as a client timeout, throws inside
                    // this continuation. The continuation task then faults, the await rethrows,
                    // and the outer catch converts the error into a failure response.
                    responseMessage = responseTask.Result;


                });


                if (responseMessage != null)
                {
                    httpResponse = await responseMessage.Content.ReadAsStringAsync();
                    // The HTTP status code is not checked. Any body is deserialized into T, so an
                    // error page that is not JSON raises JsonReaderException and goes to the
                    // catch. With NullValueHandling.Ignore, JSON nulls leave the property defaults
                    // of T in place.
                    response = JsonConvert.DeserializeObject<T>(httpResponse, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                }

                // Covers a body such as the JSON literal null, for which deserialization yields no
                // object. The result is replaced with a failure response so callers can always
                // read Success and ServiceMessage.
                if (response == null)
                {
                    response = (T)Activator.CreateInstance(typeof(T));
                    response.Success = false;
                    response.ServiceMessage = "Unexpected null response received";
                }

                // Logs the method, URL, body and status when the caller asked for it, when no body
                // was read because the send faulted, or when the server reported Success false.
                if (loggingResponse || httpResponse == null || response == null || !response.Success)
                {
                    Logger.Log(this, string.Format("{0} returned:{1} statusCode:{2}", loggingPrefix, httpResponse, responseMessage?.StatusCode));
                }

                //Update or Terminate JWT
                await authService.ProcessAuthResponseFromServer(response);

                // The response is passed to httpCache.SetEntry whether or not Success is true.
                // With a null requestCacheKey, what happens is left to ObjectCache.
                httpCache.SetEntry(requestCacheKey, response);

                return response;

            }
            catch (Exception e)
            {

                // Malformed JSON gets an extra log line before the common conversion. This path
                // also skips ProcessAuthResponseFromServer and the cache store, which only run
                // after a successful deserialization.
                if (e is JsonReaderException)
                {
                    Logger.Log(this, "Unable to read JSON - server returned:" + e.Message);
                }

                return ConvertExceptionToResponse<T>(url, method, errorPrefixOverride, loggingPrefix, httpResponse, responseMessage, e, stopwatch);
            }

        }


        /// <summary>
        /// The signature matches a TaskScheduler.UnobservedTaskException handler. It marks the
        /// exception observed only when the first inner exception is an ObjectDisposedException
        /// whose ObjectName is "MobileAuthenticatedStream". Every other unobserved exception is
        /// left untouched.
        /// </summary>
        public static void HandleUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            ObjectDisposedException objectDisposedException = e.Exception?.InnerException as ObjectDisposedException;
            if (objectDisposedException != null && "MobileAuthenticatedStream".Equals(objectDisposedException.ObjectName))
            {
                e.SetObserved();
                // Returning true from the predicate marks every inner exception as handled, so
                // Handle does not rethrow any part of the aggregate.
                e.Exception.Handle((ex) =>
                {
                    // this should have been overridden by .ConfigureAwait(false);
                    Logger.Log(typeof(SimpleService), "TaskScheduler Swallowed MobilAuthenticatedStream exception");
                    return true;
                });
            }
        }

        /// <summary>
        /// Builds the failure response that PerformGenericHttp returns for any error. It creates a
        /// new T with Success false, logs the timing and context, and then classifies the
        /// exception. Common connectivity errors are only logged. Any other error goes to
        /// AnalyticsManager.HandleException. In both cases a network-error analytics event is
        /// registered, carrying a CommonError flag.
        /// </summary>
        private T ConvertExceptionToResponse<T>(string url, string method, string errorPrefixOverride, string loggingPrefix, string httpResponse, HttpResponseMessage responseMessage, Exception e, Stopwatch stopwatch) where T : BaseServerResponse, new()
        {

            T response = (T)Activator.CreateInstance(typeof(T));
            response.Success = false;
            // With no override and an exception message of "Connection refused", the
            // ServiceMessage becomes "Unexpected error: (Connection refused)". With an override
            // such as "Unable to log in due to an unexpected issue:", that prefix replaces
            // "Unexpected error:".
            response.ServiceMessage = (errorPrefixOverride == null ? "Unexpected error:" : errorPrefixOverride) + " (" + e.Message + ")";

            // Integer division truncates to whole seconds, so 2750 elapsed milliseconds gives "2"
            // and anything under one second gives "0".
            string timingSecs = ((stopwatch.ElapsedMilliseconds / 1000).ToString()) ?? "";

            Logger.Log(this, string.Format("{0} secs:{1} error:{2} inner:{3}  statusCode:{4} returned:{5}", loggingPrefix, timingSecs, e.Message, e.InnerException?.Message, responseMessage?.StatusCode, httpResponse));

            bool isCommonError = false;
            // Each phrase is tested against the exception's type name, its message and its direct
            // inner exception's message. A TaskCanceledException therefore matches through its
            // type name even if its message contains none of the phrases.
            if (ExceptionOrInnerContains(e, "ConnectFailure") ||
                    ExceptionOrInnerContains(e, "An error occurred while sending the request") ||
                    ExceptionOrInnerContains(e, "The operation has timed out") ||
                    ExceptionOrInnerContains(e, "A task was canceled") ||
                    ExceptionOrInnerContains(e, "Network is unreachable") ||
                    ExceptionOrInnerContains(e, "Connection refused") ||
                    ExceptionOrInnerContains(e, "NameResolutionFailure") ||
                    ExceptionOrInnerContains(e, "Connection timed out") ||
                    ExceptionOrInnerContains(e, "The request was canceled") ||
                    ExceptionOrInnerContains(e, "The request was aborted") ||
                    ExceptionOrInnerContains(e, "The socket is not connected") ||
                    ExceptionOrInnerContains(e, "No such host is known") ||
                    ExceptionOrInnerContains(e, "Network subsystem is down") ||
                    ExceptionOrInnerContains(e, "Connection reset by peer") ||
                     ExceptionOrInnerContains(e, "Operation aborted") ||
                     ExceptionOrInnerContains(e, "The operation was canceled") ||
                     ExceptionOrInnerContains(e, "Operation aborted") ||
                     ExceptionOrInnerContains(e, "No route to host") ||
                     ExceptionOrInnerContains(e, "NameResolutionFailure") ||
                     ExceptionOrInnerContains(e, "The socket has been shut down") ||
                     ExceptionOrInnerContains(e, "Operation aborted") ||
                     ExceptionOrInnerContains(e, "TaskCanceledException") ||
                    ExceptionOrInnerContains(e, "Operation already in progress")
                ) {
                isCommonError = true;
                Logger.Log(this, "Filtered secs:" + timingSecs + " Exception:'" + e.Message + "' Inner:'" + e.InnerException?.Message + "'");
            }
            else
            {
                // Only errors that are not in the common list reach exception reporting, along
                // with the method, URL, timing and logging prefix.
                AnalyticsManager.HandleException("Error processing HTTP", this, e, new Dictionary<string, string>{
                { "Exception", e.Message },
                { "Inner", e.InnerException?.Message },
                { "Method", method },
                { "Url", url },
                { "TimingSecs", timingSecs },
                { "LoggingPrefix", loggingPrefix }
            });
            }

            // Add log entry here as well - even if we filter the above exception, use it for post-release analysis
            AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_NETWORK_ERROR, new Dictionary<string, string>{
                { "Exception", e.Message },
                { "Inner", e.InnerException?.Message },
                { "Method", method },
                { "Url", url },
                { "CommonError", isCommonError.ToString() ?? "" },
                { "LoggingPrefix", loggingPrefix }
            });

            return response;
        }


        /// <summary>
        /// Keeps the shared cookie container and the client user agent current. The cookie set is
        /// rebuilt only when the auth cookie or base URL differs from the last values recorded. The
        /// user agent is attempted once per process. Failures while setting the user agent are
        /// caught and logged, but an exception while rebuilding cookies propagates to
        /// PerformGenericHttp's catch.
        /// </summary>
        private async Task ProcessCookies()
        {
            // make sure existing cookies are up to date
            String authCookieValue = authService.getAuthCookie();

            // A null lastAuthCookie always triggers a rebuild. Since lastAuthCookie is set to the
            // current auth cookie, a null auth cookie keeps it null, and this block runs on every
            // request while no auth cookie exists.
            if (lastAuthCookie == null || lastBaseServiceUrl == null || !lastAuthCookie.Equals(authCookieValue) || !lastBaseServiceUrl.Equals(Constants.BASE_SERVICE_URL))
            {
                lastAuthCookie = authCookieValue;
                lastBaseServiceUrl = Constants.BASE_SERVICE_URL;

                CookieCollection cookies = new CookieCollection();
                cookies.Add(new Cookie("appVersion", Constants.APP_VERSION));
                cookies.Add(new Cookie("appBuild", Constants.APP_BUILD));
                cookies.Add(new Cookie("platform", await getAppStorePlatformAsString(false)));
                cookies.Add(new Cookie("platformVersion", CrossDeviceInfo.Current.Version));
                // If no install id is stored yet, the cookie is sent with an empty value.
                cookies.Add(new Cookie("installId", storageService.getValueAsString(Constants.STORAGE_KEY_INSTALL_ID, "")));

                if (authCookieValue != null)
                {
                    cookies.Add(new Cookie("authCookie", authCookieValue));
                }

                // The following replicates the same behaviour on web when we want to delete a cookie
                // the idea being to make sure and old cookie is unset before we creating the new, otherwise
                // the old cookie is updated instead
                var existingCookies = cookieContainer.GetCookies(new Uri(Constants.BASE_SERVICE_URL)).Cast<Cookie>().ToList();
                // Marks every unexpired cookie already held for the base URL as expired, so the
                // cookies added next are the only live ones for that host. An auth cookie from a
                // previous session is therefore not sent after a logout.
                existingCookies.ForEach(c =>
                {
                    if (!c.Expired)
                    {
                        c.Expired = true;
                    }
                });

                // The new cookies are added for the base URL only. Requests to any other host get
                // none of them.
                cookieContainer.Add(new Uri(Constants.BASE_SERVICE_URL), cookies);

            }

            // Have a 'seatbelt' attempt at setting the user agent
            if (!alreadyAttemptedSettingUserAgent)
            {
                // The flag is set before the attempt, so a failure here is logged once and never
                // retried.
                alreadyAttemptedSettingUserAgent = true;

                // Do completely separate in try/catch for fundamental reasons - if it's going to fail, don't
                // allow it to bork the original cookies etc.
                try
                {
                    String productName = Xamarin.Essentials.DeviceInfo.Platform.ToString();
                    String productComment = string.Format(
                        "({0}; ver:{1}; idiom:{2}; manufacturer:{3})",
                        productName,
                        Xamarin.Essentials.DeviceInfo.VersionString,
                        Xamarin.Essentials.DeviceInfo.Idiom,
                        Xamarin.Essentials.DeviceInfo.Manufacturer).ToLowerInvariant();

                    // The product token and the lowercased device comment are added as separate
                    // user-agent values, each in its own try. If the comment is rejected, the
                    // product token can still be added.
                    ProductInfoHeaderValue productHeaderValue = new ProductInfoHeaderValue("vsapp", Constants.APP_VERSION);
                    ProductInfoHeaderValue productCommentHeaderValue = new ProductInfoHeaderValue(productComment);

                    Logger.Log(this, string.Format("User Agent:'{0}' and '{1}'", productHeaderValue, productCommentHeaderValue));

                    try
                    {
                        client.DefaultRequestHeaders.UserAgent.Add(productHeaderValue);
                    }
                    catch (Exception e)
                    {
                        Logger.Log(this, string.Format("Unable to set User Agent version:'{0}' reason:'{1}'", productHeaderValue, e.Message));
                    }


                    try
                    {
                        client.DefaultRequestHeaders.UserAgent.Add(productCommentHeaderValue);
                    }
                    catch (Exception e)
                    {
                        Logger.Log(this, string.Format("Unable to set User Agent comment:'{0}' reason:'{1}'", productCommentHeaderValue, e.Message));
                    }
                }
                catch (Exception e)
                {
                    Logger.Log(this, "Was unable to set User Agent reason:" + e.Message);
                }
            }

        }

        /// <summary>
        /// Returns true when v appears in the exception's type name or message, or in the message
        /// of its direct inner exception. Deeper nested exceptions are not searched. A null
        /// exception gives false.
        /// </summary>
        private bool ExceptionOrInnerContains(Exception e, String v)
        {
            if (e == null)
            {
                return false;
            }

            if (e is Exception)
            {
                Exception fundamentalException = e as Exception;
                if (fundamentalException.GetType().Name.Contains(v) || (fundamentalException.Message != null && fundamentalException.Message.Contains(v)))
                {
                    return true;
                }

                if (fundamentalException.InnerException != null && fundamentalException.InnerException.Message != null)
                {
                    if (fundamentalException.InnerException.Message.Contains(v))
                    {
                        return true;
                    }
                }

            }

            return false;

        }

        /// <summary>
        /// Returns true for a null prefix, false when the prefix contains "uxanalytic", and true
        /// otherwise, following the rules in the comments below.
        /// </summary>
        private bool ShouldIncludeLogging(string loggingPrefix)
        {
            // if the log prefix is null, we want the server to confirm receipt
            if (loggingPrefix == null)
            {
                return true;
            }

            // UXAnalytics don't need ACK, because if it doesn't arrive, next time we'll send a bigger buffer
            if (loggingPrefix.Contains("uxanalytic"))
            {
                return false;
            }

            // diagnostic logs DO need to be ACK'd
            return true;
        }

        /// <summary>
        /// Sends a GET for metadata of one remote image. remoteId is placed in the path as passed,
        /// so it must already be URL-safe. The empty JSON payload is not sent because the GET
        /// branch ignores content.
        /// </summary>
        public async Task<PhotoMissingResponse> GetImageMetadata(string remoteId)
        {
            return await PerformGenericHttp<PhotoMissingResponse>(Constants.BASE_SERVICE_URL + "/rest/image/metadata/" + remoteId + "?appid=" + new KeyFactory().GetGalveTorAppKey(), CreateEmptyStringPostPayload(), GET, false, Constants.ServerConnectionError, false);
        }

        /// <summary>
        /// Reports device details and an intent count in the query string. loggingResponse is true,
        /// so the server's reply is always logged. The string values are inserted without escaping.
        /// </summary>
        public async Task<BaseServerResponse> AutoStartLaunch(string brand, string manufacturer, string device, string model, string product, int qtyIntents)
        {
            return await PerformGenericHttp<BaseServerResponse>(string.Format("{0}/rest/autostart/launch?brand={1}&manufacturer={2}&device={3}&model={4}&product={5}&intents={6}", Constants.BASE_SERVICE_URL, brand, manufacturer, device, model, product, qtyIntents), CreateEmptyStringPostPayload(), GET, true, Constants.ServerConnectionError, false);
        }
        /// <summary>
        /// Like AutoStartLaunch, but it sends the time value that the caller passes in as the
        /// "time" query parameter, to the bootcomplete endpoint.
        /// </summary>
        public async Task<BaseServerResponse> AutoStartBootCompleted(string brand, string manufacturer, string device, string model, string product, long timeBetweenFirstLaunchAndFirstBootComplete)
        {
            return await PerformGenericHttp<BaseServerResponse>(string.Format("{0}/rest/autostart/bootcomplete?brand={1}&manufacturer={2}&device={3}&model={4}&product={5}&time={6}", Constants.BASE_SERVICE_URL, brand, manufacturer, device, model, product, timeBetweenFirstLaunchAndFirstBootComplete), CreateEmptyStringPostPayload(), GET, true, Constants.ServerConnectionError, false);
        }

        /// <summary>
        /// Creates a new empty UTF-8 JSON body for each call, because each request consumes its own
        /// HttpContent. GET and DELETE callers pass it, but PerformGenericHttp does not send it for
        /// those methods.
        /// </summary>
        private static StringContent CreateEmptyStringPostPayload()
        {
            return new StringContent("", Encoding.UTF8, "application/json");
        }

        /// <summary>
        /// Matches any value that starts with "TEST" in any letter case and is exactly eight
        /// characters long. "test1234" and "TESTABCD" both match, since the remaining four
        /// characters are not checked for digits, while "TEST12" does not. A null registration
        /// throws on StartsWith.
        /// </summary>
        public static bool IsRegistrationInTestFormat(string registrationNumber){
            // logic here - if it's 'TEST%d%d%d%d'
            if (registrationNumber.StartsWith("TEST", StringComparison.OrdinalIgnoreCase)) {
                return registrationNumber.Length.Equals("TESTHHMM".Length);
            }
            return false;
        }

        /// <summary>
        /// Converts the check type to the server's level parameter and posts the token as the plain
        /// text body. The other values go into the query string unescaped, so a null vin or v5
        /// value becomes an empty parameter.
        /// </summary>
        public async Task<VehicleCheckResponse> GetVehicleCheck(string registrationNumber, string vin, VehicleCheckTypeEnum checkType, string v5DocSerial, string v5DocIssueDate, string platform, string token)
        {
            string level = VehicleCheckTypeEnumMethods.ConvertToWebServiceLevelParameter(checkType);

            return await PerformGenericHttp<VehicleCheckResponse>(Constants.BASE_SERVICE_URL + "/rest/vehicleCheck?reg=" + registrationNumber + "&level=" + level + "&appid=" + new KeyFactory().GetGalveTorAppKey() + "&vin=" + vin + "&v5DocSerial=" + v5DocSerial + "&v5DocIssueDate=" + v5DocIssueDate + "&platform=" + platform + "&calrira=true", new StringContent(token, Encoding.UTF8, "application/text"), POST, false, Constants.ServerConnectionError, false);
        }

        /// <summary>
        /// Resolves the store platform string with the non-purchase flag before building the query.
        /// The empty payload is ignored because the request is a GET.
        /// </summary>
        public async Task<BaseServerResponse> IsSalvageCheckEnabled()
        {

            string baseUrl = Constants.BASE_SERVICE_URL;
            string appId = new KeyFactory().GetGalveTorAppKey();

            string platform = await getAppStorePlatformAsString(false);

            string url = baseUrl + "/rest/isSalvageCheckEnabled?appid=" + appId + "&platform=" + platform;

            return await PerformGenericHttp<BaseServerResponse>(url, CreateEmptyStringPostPayload(), GET, false, Constants.ServerConnectionError, false);
        }

        /// <summary>
        /// The level parameter is appended only when the caller supplies one. Without it, the query
        /// carries just the registration, app id and platform after ignoreDvsPreChecks.
        /// </summary>
        public async Task<VehicleCheckAvailabilityResult> GetAvailabilityCheck(string registrationNumber, string platform, string level = null)
        {
            //No  calrira=true
            string vehicleCheckAvailabilityUrl = Constants.BASE_SERVICE_URL + "/rest/isVehicleCheckAvailable?ignoreDvsPreChecks=true&reg=" + registrationNumber + "&appid=" + new KeyFactory().GetGalveTorAppKey() + "&platform=" + platform;

            if (level != null)
            {
                vehicleCheckAvailabilityUrl += "&level=" + level;
            }

            return await PerformGenericHttp<VehicleCheckAvailabilityResult>(vehicleCheckAvailabilityUrl, CreateEmptyStringPostPayload(), GET, true, Constants.ServerConnectionError, false);

        }

        /// <summary>
        /// The four AutoRestore methods call the same /rest/vehicleCheck/user endpoint and differ
        /// only in the identifier sent beside the vrm. Their failure messages include that
        /// identifier, so it appears in the returned ServiceMessage and in the logs.
        /// </summary>
        public async Task<VehicleCheckAutoRestoreResponse> AutoRestoreVehicleCheckByVrm(string vrm)
        {
            string vehicleCheckAutoRestoreUrl = Constants.BASE_SERVICE_URL + "/rest/vehicleCheck/user?vrm=" + vrm + "&isApp=true&appid=" + new KeyFactory().GetGalveTorAppKey();
            return await PerformGenericHttp<VehicleCheckAutoRestoreResponse>(vehicleCheckAutoRestoreUrl, CreateEmptyStringPostPayload(), GET, false, "Unable to obtain report history by VRM '" + vrm + "'", false);
        }

        public async Task<VehicleCheckAutoRestoreResponse> AutoRestoreVehicleCheckByGpaCode(string vrm, string gpaCode)
        {
            string vehicleCheckAutoRestoreUrl = Constants.BASE_SERVICE_URL + "/rest/vehicleCheck/user?vrm=" + vrm + "&gpaCode=" + gpaCode + "&isApp=true&appid=" + new KeyFactory().GetGalveTorAppKey();
            return await PerformGenericHttp<VehicleCheckAutoRestoreResponse>(vehicleCheckAutoRestoreUrl, CreateEmptyStringPostPayload(), GET, false, "Unable to obtain report history by Google Play Receipt '" + gpaCode + "'", false);
        }

        public async Task<VehicleCheckAutoRestoreResponse> AutoRestoreVehicleCheckByAppleOrderId(string vrm, string appleOrderId)
        {
            string vehicleCheckAutoRestoreUrl = Constants.BASE_SERVICE_URL + "/rest/vehicleCheck/user?vrm=" + vrm + "&appleOrderId=" + appleOrderId + "&isApp=true&appid=" + new KeyFactory().GetGalveTorAppKey();
            return await PerformGenericHttp<VehicleCheckAutoRestoreResponse>(vehicleCheckAutoRestoreUrl, CreateEmptyStringPostPayload(), GET, false, "Unable to obtain report history by Apple Order Id '" + appleOrderId + "'", false);
        }

        public async Task<VehicleCheckAutoRestoreResponse> AutoRestoreVehicleCheckByEmail(string vrm, string email)
        {
            string vehicleCheckAutoRestoreUrl = Constants.BASE_SERVICE_URL + "/rest/vehicleCheck/user?vrm=" + vrm + "&email=" + Uri.EscapeDataString(email) + "&isApp=true&appid=" + new KeyFactory().GetGalveTorAppKey();
            return await PerformGenericHttp<VehicleCheckAutoRestoreResponse>(vehicleCheckAutoRestoreUrl, CreateEmptyStringPostPayload(), GET, false, "Unable to obtain report history by VRM and Email combo vrm:'"+vrm+"' email:'"+email+"'", false);
        }

        /// <summary>
        /// Sent as a POST with an empty JSON body. The registration and restore code are query
        /// parameters and are not escaped.
        /// </summary>
        public async Task<VehicleCheckResponse> RestoreVehicleCheck(string registrationNumber, string restoreCode)
        {
            return await PerformGenericHttp<VehicleCheckResponse>(Constants.BASE_SERVICE_URL + "/rest/vehicleCheck/restore?reg=" + registrationNumber + "&appid=" + new KeyFactory().GetGalveTorAppKey() + "&restoreCode=" + restoreCode, CreateEmptyStringPostPayload(), POST, false, "Unable to restore the vehicle check due to an unexpected issue:", false);
        }

        /// <summary>
        /// A null optionalVin is concatenated as an empty string, so the query then carries "vin="
        /// with no value.
        /// </summary>
        public async Task<TccPoliceResponse> GetPoliceResponseWithOptionalVin(string registrationNumber, string optionalVin)
        {
            var purchaseManager = await NinjectKernel.Instance.kernel.Get<IObjectFactory>().GetPurchaseManager();

            TccPoliceResponse police = await PerformGenericHttp<TccPoliceResponse>(Constants.BASE_SERVICE_URL + "/rest/velmeVik/stolen?reg=" + registrationNumber + "&vin=" + optionalVin + "&appid=" + new KeyFactory().GetGalveTorAppKey() + "&isRefreshing=false", CreateEmptyStringPostPayload(), GET, false, Constants.ServerConnectionError, false);

            // A failure that arrives without a message, for example a server body that sets
            // success false but gives no message, receives the standard connection error text so
            // the UI has something to show.
            if (!police.Success && police.ServiceMessage == null)
            {
                police.ServiceMessage = Constants.ServerConnectionError;
            }

            return police;

        }

        public async Task<VelmeVikModel> Search(string registrationNumber, bool isRefreshing)
        {
            // Registrations that match the test format are answered locally with a fixed vehicle
            // and one passing MOT record. The network is never contacted. The code assumes the new
            // model already has a non-null VehicleDetails object.
            if (IsRegistrationInTestFormat(registrationNumber)) {
                VelmeVikModel testVdm = new VelmeVikModel(){
                        Success = true,
                        VehicleMotData = new RangeObservableCollection<MotData>()
                    };
                    testVdm.VehicleDetails.Registration = registrationNumber;
                    testVdm.VehicleDetails.DateOfRegistration = System.DateTime.Now.AddYears(-10);
                    testVdm.VehicleDetails.Fuel = "Magic";
                    testVdm.VehicleDetails.Make = "Fake";
                    testVdm.VehicleDetails.Model = "Awesome";
                    testVdm.VehicleDetails.Motd = true;
                    testVdm.VehicleDetails.MotExpiryDate = System.DateTime.Now;
                    testVdm.VehicleDetails.TaxDueDate = System.DateTime.Now;
                    testVdm.VehicleDetails.Taxed = true;
                    var testMotData = new MotData();
                    testMotData.AdvisoryNoticeItems = new RangeObservableCollection<string>();
                    testMotData.ExpiryDate = System.DateTime.Now;
                    testMotData.MotNumber = 12345;
                    testMotData.Odometer = 2000;
                    testMotData.ReasonsForFailure = new RangeObservableCollection<string>();
                    testMotData.TestDate = System.DateTime.Now.AddYears(-1);
                    testMotData.TestResult = true;
                    testVdm.VehicleMotData.Add(testMotData);
                    return testVdm;
            }

            var purchaseManager = await NinjectKernel.Instance.kernel.Get<IObjectFactory>().GetPurchaseManager();

            // isRefreshing is formatted through string.Format, so the server receives "True" or
            // "False".
            VelmeVikModel vdm = await PerformGenericHttp<VelmeVikModel>(string.Format("{0}/rest/velmeVik?reg={1}&appid={2}&isRefreshing={3}&includeSources=true", Constants.BASE_SERVICE_URL, registrationNumber, new KeyFactory().GetGalveTorAppKey(), isRefreshing), CreateEmptyStringPostPayload(), GET, false, Constants.ServerConnectionError, false);

            // Gives a message-less failure the same connection error text used for police lookups.
            if (!vdm.Success && vdm.ServiceMessage == null)
            {
                vdm.ServiceMessage = Constants.ServerConnectionError;
            }

            // The stolen-check time is recorded only when the server succeeded and actually
            // included police data.
            if (vdm.Success && vdm.Police != null)
            {
                vdm.LastStolenCheckDateTime = System.DateTime.Now;
            }

            return vdm;

        }


        /// <summary>
        /// Returns true whenever the base service URL differs from the default live URL, including
        /// after any runtime change to Constants.BASE_SERVICE_URL.
        /// </summary>
        public bool IsTestURL()
        {
            return !Constants.DEFAULT_LIVE_URL.Equals(Constants.BASE_SERVICE_URL);
        }

        public async Task<AuthResponse> Logout(string appToken, AuthService authService)
        {
            // Posts an empty JSON body. The session is identified by the auth cookie that
            // ProcessCookies placed in the container. The shared authService field then processes
            // the reply inside PerformGenericHttp, not the authService argument.
            return await PerformGenericHttp<AuthResponse>(Constants.BASE_SERVICE_URL + "/rest/logout", CreateEmptyStringPostPayload(), POST, false, "Unable to log out due to an unexpected issue:", false);
        }

        public async Task<BaseServerResponse> LogoutOtherDevices()
        {
            // Sends the app id and a tick value as a form-encoded body.
            return await PerformGenericHttp<BaseServerResponse>(Constants.BASE_SERVICE_URL + "/rest/logoutOtherDevices", new FormUrlEncodedContent(new[]
              {
                     new KeyValuePair<string, string>("appId", new KeyFactory().GetGalveTorAppKey()),
                    new KeyValuePair<string, string>("_", DateTime.Now.Ticks.ToString() ?? "")

                            }), POST, false, "Unable to log out all devices due to an unexpected issue:", false);
        }


        /// <summary>
        /// isLogin picks between the login and register endpoints. Both get the same form body. A
        /// push token is included only when push permission is granted, otherwise the pushToken
        /// field carries null. pushDebug is always "False" here.
        /// </summary>
        public async Task<AuthResponse> Auth(string email, string password, bool isLogin)
        {
            bool pushDebug = false;
            String pushToken = null;

            if (await PushManager.HasPushPermission()){
                pushToken = PushManager.getPushToken();
            }

            string appVersionAndBuildComposite = Constants.APP_VERSION + "-" + Constants.APP_BUILD;

            Logger.LogInfo("Auth Request");

            string url = isLogin ? Constants.BASE_SERVICE_URL + "/rest/login" : Constants.BASE_SERVICE_URL + "/rest/register";

            // The platform helper is called twice, with true for pushPlatform and with false for
            // platform, so the two fields can differ. Version is sent as APP_VERSION and APP_BUILD
            // joined by a hyphen.
            return await PerformGenericHttp<AuthResponse>(url, new FormUrlEncodedContent(new[]
              {
                     new KeyValuePair<string, string>("appId", new KeyFactory().GetGalveTorAppKey()),
                    new KeyValuePair<string, string>("email", email),
                    new KeyValuePair<string, string>("password", password),
                    new KeyValuePair<string, string>("pushPlatform", await getAppStorePlatformAsString(true)),
                    new KeyValuePair<string, string>("pushDebug", pushDebug.ToString() ?? ""),
                    new KeyValuePair<string, string>("pushToken", pushToken),
                    new KeyValuePair<string, string>("isShove", "true"),
                    new KeyValuePair<string, string>("version", appVersionAndBuildComposite),
                    new KeyValuePair<string, string>("platform", await getAppStorePlatformAsString(false)),
                    new KeyValuePair<string, string>("_", DateTime.Now.Ticks.ToString() ?? "")


                            }), POST, false, "Unable to log in due to an unexpected issue:", false);
        }



        // You need the featureService for this, hence not being in the (more appropriate) VelmeVikManager
        public async Task<PhotoUploadResponse> BackupVdmPhotosToServer(VelmeVikModel vdm, IFeatureService featureService)
        {

            // Need to get the photo's local path and upload to server to obtain the ID that the server assigns
            if (vdm == null)
            {
                // Each early exit returns a failure with a distinct numbered message, so the logs
                // and the user-facing text show which precondition failed: no model, no first
                // photo, or no local file path.
                Logger.Log(this, "BackupPhotos skipping because no VDM");
                return new PhotoUploadResponse() { Success = false, ServiceMessage = "Unable to backup photos due to an unexpected issue #1" };
            }

            // The photo taken from PVD is uploaded, and on success its new remote id is written
            // back into PVD.
            PersonalVelmeVikModel pvd = vdm.PVD;

            if (pvd?.FirstPhoto == null)
            {
                Logger.Log(this, "BackupPhotos skipping because no FirstPhoto");
                return new PhotoUploadResponse() { Success = false, ServiceMessage = "Unable to backup photos due to an unexpected issue #2" };
            }

            var firstPhoto = pvd.FirstPhoto;

            // The registration becomes a path segment of the upload URL as passed, without
            // escaping.
            string reg = vdm.VehicleDetails.Registration;

            // apk does the base64 and got it out of photo.getBytes
            if (firstPhoto.LocalFilePath == null || firstPhoto.LocalFilePath.Length == 0)
            {
                Logger.Log(this, "BackupPhotos skipping because no LocalFilePath (might be a remote image)");
                return new PhotoUploadResponse() { Success = false, ServiceMessage = "Unable to backup photos due to an unexpected issue #3" };
            }

            ImageSource.FromFile(firstPhoto.LocalFilePath);
            // The content type comes only from the file extension. An unrecognised extension
            // aborts the upload before any base64 encoding or network work.
            string mediaType = getMediaType(firstPhoto.LocalFilePath);

            Logger.Log(this, "BackupPhotos detected mediaType:" + mediaType);

            if (mediaType == null)
            {
                Logger.Log(this, "BackupPhotos detected UNKNOWN mediaType - aborted!");
                return new PhotoUploadResponse() { Success = false, ServiceMessage = "Unable to backup photos due to an unknown photo format for filename:" + firstPhoto.LocalFilePath };
            }

            // The featureService argument, not the field, produces the base64 text of the photo,
            // which is sent as the body labelled with the image media type.
            var content = new StringContent(featureService.getBase64ForPhoto(firstPhoto),
                            Encoding.UTF8,
                            mediaType);


            PhotoUploadResponse response = await PerformGenericHttp<PhotoUploadResponse>(Constants.BASE_SERVICE_URL + "/rest/image/" + reg + "?appid=" + new KeyFactory().GetGalveTorAppKey(), content, POST, false, "Unable to backup photos due to an unexpected issue:", false);

            if (response.Success)
            {
                // The returned id is written to FirstPhoto and to the first element of Photos.
                // Photos must therefore hold at least one element, because First() throws on an
                // empty sequence.
                String remoteImagePath = response.Id;
                Logger.Log(this, "BackupPhotos remoteId:" + remoteImagePath);
                firstPhoto.RemoteId = remoteImagePath;
                pvd.Photos.First().RemoteId = remoteImagePath;
            }

            return response;
        }


        /// <summary>
        /// Lowercases the path and maps the endings .jpg or .jpeg, .png and .gif to their image
        /// media types. For example "IMG_01.JPEG" gives "image/jpeg". Any other ending, or a null
        /// path, gives null.
        /// </summary>
        private string getMediaType(string localFilePath)
        {
            if (localFilePath != null)
            {
                string fileNameLowerCase = localFilePath.ToLower();

                if (fileNameLowerCase.EndsWith(".jpg", StringComparison.Ordinal) || fileNameLowerCase.EndsWith(".jpeg", StringComparison.Ordinal))
                {
                    return "image/jpeg";
                }

                if (fileNameLowerCase.EndsWith(".png", StringComparison.Ordinal))
                {
                    return "image/png";
                }

                if (fileNameLowerCase.EndsWith(".gif", StringComparison.Ordinal))
                {
                    return "image/gif";
                }
            }

            return null;
        }

        /// <summary>
        /// Posts the garage, together with summary counts in the query string, to /rest/garage. In
        /// summary mode the JSON is cut down according to the server's garage stats level. An
        /// unchanged summary upload is skipped by comparing it with the last uploaded endpoint and
        /// payload, which are kept in local storage. Skipped cases return a StartupResponse with
        /// Success false and a reason in ServiceMessage.
        /// </summary>
        public async Task<StartupResponse> BackupGarageToServer(RangeObservableCollection<VelmeVikModel> vehicles, bool summaryOnly, ILocalStorageService storageService)
        {
            // The non-short-circuit & evaluates both operands, but the result is true only when
            // there is no network and summaryOnly is set. A full backup still goes ahead offline
            // and fails inside PerformGenericHttp.
            if (NetworkStability.Current.Status == NetworkStatus.None & summaryOnly){
                Logger.Log(this, "Skipping stats - no internet");
                return new StartupResponse() { Success = false, ServiceMessage = "Skipping stats - no internet" };
            }

            int vehicles_count = vehicles.Count();
            int vehiclesArchived_count = 0;
            int basicCheck_count = 0;
            int advancedCheck_count = 0;
            int salvage_count = 0;
            int assistedDVSA_count = 0;
            int photos_count = 0;


            // The try/catch is per vehicle, so a vehicle whose PVD is null only loses its
            // remaining counts and is reported to analytics. Counts already incremented for that
            // vehicle before the exception are kept, and the loop moves on.
            foreach (VelmeVikModel enumeratedVdm in vehicles)
            {
                try
                {
                    // Only the first matching check type is counted. A check that reports both
                    // basic and advanced counts as basic.
                    if (enumeratedVdm.PVD.Archived){
                        vehiclesArchived_count++;
                    }
                    if (enumeratedVdm.PVD.FirstPhoto != null){
                        photos_count++;
                    }
                    if (enumeratedVdm.LatestCheck != null)
                    {
                        var check = enumeratedVdm.LatestCheck;
                        if (check.IsBasicCheck)
                        {
                            basicCheck_count++;
                        }
                        else if (check.IsAdvancedCheck)
                        {
                            advancedCheck_count++;
                        }
                    }
                    if ("H".Equals(enumeratedVdm.DetailedVehicleSpec?.Other?.GalveTorInternalSource))
                    {
                        assistedDVSA_count++;
                    }
                    if (enumeratedVdm.VdmSalvageResults?.DateOfCheck != null)
                    {
                        salvage_count++;
                    }
                }
                catch (Exception e)
                {
                    AnalyticsManager.HandleException("Couldn't extract garage stats", this, e);
                }

            }

            bool shouldLogPushToken = false;
            String pushToken = null;

            if (await PushManager.HasPushPermission()){
                pushToken = PushManager.getPushToken();
            }

            // The push token is replaced by an empty string so the query carries "pushToken="
            // rather than nothing, which also keeps the endpoint string stable for change
            // detection.
            if (pushToken == null) {
                pushToken = "";
            }

            String baseUrl = Constants.BASE_SERVICE_URL;
            String appId = new KeyFactory().GetGalveTorAppKey();
            String summaryOnlyParam = String.Format("&summaryOnly={0}", summaryOnly);
            String vehicles_count_param = String.Format("&vehicles={0}", vehicles_count);
            String vehiclesArchived_count_param = String.Format("&vehiclesArchived={0}", vehiclesArchived_count);
            String basic_check_count_param = String.Format("&basic={0}", basicCheck_count);
            String advanced_check_count_param = String.Format("&advanced={0}", advancedCheck_count);
            String salvage_count_param = String.Format("&salvage={0}", salvage_count);
            String assisted_dvsa_count_param = String.Format("&dvs={0}", assistedDVSA_count);
            String photos_count_param = String.Format("&photos={0}", photos_count);
            // The endpoint includes every count, the push platform and the push token. Any change
            // to these makes the change check below treat the upload as new, even when the vehicle
            // JSON is identical.
            String endpoint = baseUrl + "/rest/garage?appid=" + appId + summaryOnlyParam + vehicles_count_param + vehiclesArchived_count_param + basic_check_count_param + advanced_check_count_param + salvage_count_param + assisted_dvsa_count_param + photos_count_param + String.Format("&pushPlatform={0}&pushToken={1}&pushDebug={2}&isShove=true", await getAppStorePlatformAsString(true), pushToken, shouldLogPushToken);

            // The full garage serialized with dates as UTC. This is the payload for non-summary
            // backups, and summary mode overwrites it below.
            var jsonPayload = JsonConvert.SerializeObject(vehicles, new JsonSerializerSettings { DateTimeZoneHandling = DateTimeZoneHandling.Utc });

            if (summaryOnly)
            {
                // Check that none of the basic, on, MOT, insurance, breakdown, warranty, garage features are ON
                int statsLevel = StartupResponse.GARAGE_STAT_LEVEL_OFF;
                // Without forceUpdate this usually returns the process-wide cached startup
                // response, so the stats level can come from an earlier appStart call.
                StartupResponse freshStartupResponse = await GetStartupResponse(false, false);
                if (freshStartupResponse != null)
                {
                    statsLevel = freshStartupResponse.GarageStatsLevel;
                    if (statsLevel > StartupResponse.GARAGE_STAT_LEVEL_OFF)
                    {
                        // But update what account we're associated with? - incase we were logged in and are now anon, or vice versa
                        if (freshStartupResponse.Success && freshStartupResponse.Auth == null)
                        {
                            // If stats are enabled but the startup response had no account, a
                            // forced refresh must yield a pseudo account. Otherwise the stats are
                            // not sent at all.
                            StartupResponse startupResponse = await GetStartupResponse(true, false);
                            if (startupResponse?.Auth == null || !startupResponse.Auth.IsPseudo)
                            {
                                Logger.Log(this, "Skipping stats - couldn't create pseudo");
                                return new StartupResponse() { Success = false, ServiceMessage = "Skipping stats - couldn't create pseduo" };
                            }
                        }
                    }
                }

                // Also reached when no startup response was available, because statsLevel then
                // keeps its OFF default.
                if (statsLevel == StartupResponse.GARAGE_STAT_LEVEL_OFF)
                {
                    return new StartupResponse() { Success = false, ServiceMessage = "Skipping garage stats statsLevel:OFF" };
                }

                // This assignment is overwritten below whenever statsLevel is at least the VRMS
                // level. Otherwise the else branch sets the same "[]".
                if (statsLevel == StartupResponse.GARAGE_STAT_LEVEL_GARAGE_SIZE) {
                    jsonPayload = "[]";
                }


                // Builds a compact JSON array with one object per vehicle. The level decides what
                // each object holds. At the VRMS level it holds only the registration and an
                // Archived flag. At the REMINDERS level it also holds make, model, nickname and
                // each reminder date that is set. Any other level at or above VRMS writes an empty
                // object per vehicle.
                StringWriter garageFeatureAppropriateJson = new StringWriter(new StringBuilder());
                using (JsonWriter writer =
                 new JsonTextWriter(garageFeatureAppropriateJson)
                {
                    Formatting = Newtonsoft.Json.Formatting.None
                })
                {
                    // The >= test relies on the ordering of the level constants. Levels below
                    // VRMS, such as garage size, take the else branch and send an empty array.
                    if (statsLevel >= StartupResponse.GARAGE_STAT_LEVEL_VRMS) {
                        writer.WriteStartArray();

                        foreach (VelmeVikModel enumeratedVdm in vehicles)
                        {
                            writer.WriteStartObject();

                            if (statsLevel == StartupResponse.GARAGE_STAT_LEVEL_VRMS){
                                writer.WritePropertyName("VehicleDetails");
                                writer.WriteStartObject();
                                writer.WritePropertyName("Registration");
                                writer.WriteValue(enumeratedVdm.VehicleDetails.Registration);

                                // Archived is written only when true. The server sees its absence
                                // as the non-archived case rather than an explicit false.
                                if (enumeratedVdm.PVD.Archived){
                                    writer.WritePropertyName("Archived");
                                    writer.WriteValue(true);
                                }

                                writer.WriteEnd();
                            }

                        // Include Make/Model/Nickname in ALL the reminder modes
                        if (statsLevel == StartupResponse.GARAGE_STAT_LEVEL_REMINDERS) {

                            // The VehicleDetails object opened here is closed at the WriteEnd
                            // below, before the PVD object starts. The PVD object stays open until
                            // the WriteEnd after the custom reminder data.
                            writer.WritePropertyName("VehicleDetails");
                            writer.WriteStartObject();
                            writer.WritePropertyName("Registration");
                            writer.WriteValue(enumeratedVdm.VehicleDetails.Registration);

                            writer.WritePropertyName("Make");
                            writer.WriteValue(enumeratedVdm.VehicleDetails.Make);
                            writer.WritePropertyName("Model");
                            writer.WriteValue(enumeratedVdm.VehicleDetails.Model);


                                if (enumeratedVdm.PVD.Archived){
                                writer.WritePropertyName("Archived");
                                writer.WriteValue(true);
                            }

                            writer.WriteEnd();

                            writer.WritePropertyName("PVD");
                            writer.WriteStartObject();
                            writer.WritePropertyName("Nickname");
                            // Nickname is always written, as JSON null when there is none, unlike
                            // the dates, which are omitted when missing.
                            writer.WriteValue(enumeratedVdm?.PVD?.Nickname);

                            if (enumeratedVdm?.PVD?.TaxDueDate != null)
                            {
                                writer.WritePropertyName("TaxDueDate");
                                // Takes the calendar date and labels it UTC without converting it.
                                // A due date stored as 14:30 local time becomes midnight of the
                                // same day in UTC, so a time-zone shift cannot move it to the
                                // previous or next day. Every reminder date below, and
                                // WriteCRDIfNotNull, uses the same pattern.
                                writer.WriteValue(DateTime.SpecifyKind(((DateTime)enumeratedVdm.PVD.TaxDueDate).Date, DateTimeKind.Utc));
                            }

                            if (enumeratedVdm?.PVD?.MotDueDate != null)
                            {
                                writer.WritePropertyName("MotDueDate");
                                writer.WriteValue(DateTime.SpecifyKind(((DateTime)enumeratedVdm.PVD.MotDueDate).Date, DateTimeKind.Utc));
                            }

                            if (enumeratedVdm?.PVD?.InsuranceData?.RenewalDate != null)
                            {
                                writer.WritePropertyName("InsuranceData");
                                writer.WriteStartObject();
                                writer.WritePropertyName("RenewalDate");
                                writer.WriteValue(DateTime.SpecifyKind(((DateTime)enumeratedVdm.PVD.InsuranceData.RenewalDate).Date, DateTimeKind.Utc));

                                writer.WriteEnd();
                            }

                            if (enumeratedVdm?.PVD?.BreakdownData?.RenewalDate != null)
                            {
                                writer.WritePropertyName("BreakdownData");
                                writer.WriteStartObject();
                                writer.WritePropertyName("RenewalDate");
                                writer.WriteValue(DateTime.SpecifyKind(((DateTime)enumeratedVdm.PVD.BreakdownData.RenewalDate).Date, DateTimeKind.Utc));

                                writer.WriteEnd();
                            }

                            // The ServiceData object is written only when at least one of its two
                            // dates exists, and inside it each date appears only if present.
                            if (enumeratedVdm?.PVD?.ServiceData?.ServiceDueDate != null || enumeratedVdm?.PVD?.ServiceData?.CambeltDueDate != null)
                            {
                                writer.WritePropertyName("ServiceData");
                                writer.WriteStartObject();
                                if (enumeratedVdm?.PVD?.ServiceData?.ServiceDueDate != null)
                                {
                                    writer.WritePropertyName("ServiceDueDate");
                                    writer.WriteValue(DateTime.SpecifyKind(((DateTime)enumeratedVdm.PVD.ServiceData.ServiceDueDate).Date, DateTimeKind.Utc));
                                }
                                if (enumeratedVdm?.PVD?.ServiceData?.CambeltDueDate != null)
                                {
                                    writer.WritePropertyName("CambeltDueDate");
                                    writer.WriteValue(DateTime.SpecifyKind(((DateTime)enumeratedVdm.PVD.ServiceData.CambeltDueDate).Date, DateTimeKind.Utc));
                                }

                                writer.WriteEnd();
                            }

                            if (enumeratedVdm?.PVD?.WarrantyData?.RenewalDate != null)
                            {
                                writer.WritePropertyName("WarrantyData");
                                writer.WriteStartObject();
                                writer.WritePropertyName("RenewalDate");
                                writer.WriteValue(DateTime.SpecifyKind(((DateTime)enumeratedVdm.PVD.WarrantyData.RenewalDate).Date, DateTimeKind.Utc));

                                writer.WriteEnd();
                            }

                            // The reminder text is written only alongside a due date. Text without
                            // a date is dropped.
                            if (enumeratedVdm?.PVD?.CustomReminderDueDate != null)
                            {
                                writer.WritePropertyName("CustomReminderDueDate");
                                writer.WriteValue(DateTime.SpecifyKind(((DateTime)enumeratedVdm.PVD.CustomReminderDueDate).Date, DateTimeKind.Utc));

                                if (enumeratedVdm?.PVD?.CustomReminderText != null)
                                {
                                    writer.WritePropertyName("CustomReminderText");
                                    writer.WriteValue(enumeratedVdm.PVD.CustomReminderText);
                                }
                            }

                            if (enumeratedVdm?.PVD?.CustomReminderData != null)
                            {
                                writer.WritePropertyName("CustomReminderData");
                                writer.WriteStartObject();

                                // The eight numbered reminder slots are written in order. Each
                                // date/text pair goes out only when its date is set, as handled by
                                // WriteCRDIfNotNull.
                                WriteCRDIfNotNull(writer, "CustomReminderDueDate1", "CustomReminderText1", enumeratedVdm.PVD.CustomReminderData.CustomReminderDueDate1, enumeratedVdm.PVD.CustomReminderData.CustomReminderText1);
                                WriteCRDIfNotNull(writer, "CustomReminderDueDate2", "CustomReminderText2", enumeratedVdm.PVD.CustomReminderData.CustomReminderDueDate2, enumeratedVdm.PVD.CustomReminderData.CustomReminderText2);
                                WriteCRDIfNotNull(writer, "CustomReminderDueDate3", "CustomReminderText3", enumeratedVdm.PVD.CustomReminderData.CustomReminderDueDate3, enumeratedVdm.PVD.CustomReminderData.CustomReminderText3);
                                WriteCRDIfNotNull(writer, "CustomReminderDueDate4", "CustomReminderText4", enumeratedVdm.PVD.CustomReminderData.CustomReminderDueDate4, enumeratedVdm.PVD.CustomReminderData.CustomReminderText4);
                                WriteCRDIfNotNull(writer, "CustomReminderDueDate5", "CustomReminderText5", enumeratedVdm.PVD.CustomReminderData.CustomReminderDueDate5, enumeratedVdm.PVD.CustomReminderData.CustomReminderText5);
                                WriteCRDIfNotNull(writer, "CustomReminderDueDate6", "CustomReminderText6", enumeratedVdm.PVD.CustomReminderData.CustomReminderDueDate6, enumeratedVdm.PVD.CustomReminderData.CustomReminderText6);
                                WriteCRDIfNotNull(writer, "CustomReminderDueDate7", "CustomReminderText7", enumeratedVdm.PVD.CustomReminderData.CustomReminderDueDate7, enumeratedVdm.PVD.CustomReminderData.CustomReminderText7);
                                WriteCRDIfNotNull(writer, "CustomReminderDueDate8", "CustomReminderText8", enumeratedVdm.PVD.CustomReminderData.CustomReminderDueDate8, enumeratedVdm.PVD.CustomReminderData.CustomReminderText8);

                                writer.WriteEnd();
                            }


                            writer.WriteEnd();

                        }

                            // Closes the per-vehicle object opened at the top of the loop. This
                            // runs for every level at or above VRMS, including levels that wrote
                            // no properties.
                            writer.WriteEndObject();
                        }
                        writer.WriteEndArray();
                        // Replaces the full serialization with the reduced array, so summary
                        // uploads never send the full model.
                        jsonPayload = garageFeatureAppropriateJson.ToString();
                    }  else {
                        jsonPayload = "[]";
                    }

                }
            }




            // We need to observe Registration field only for summaryOnly mode
            bool hasRegistrationFieldChanged = false;
            // The stored key is the endpoint and the payload joined by "::". A missing key, or any
            // difference in either part, counts as changed.
            string lastUploadedSummaryGarage = storageService.getValueAsString(Constants.STORAGE_KEY_FOR_SUMMARY_GARAGE_STATS, null);
            if (lastUploadedSummaryGarage == null || !lastUploadedSummaryGarage.Equals(endpoint + "::" + jsonPayload))
            {
                hasRegistrationFieldChanged = true;
            }

            // For the 'logged out' user, I only care about the data model changing
            // Don't care about - garage size, basic/on/MOT check count changing - because that's stored in the server, not on the device
            // not bothering to ever delete the logged out unchanged summary key, for the moment
            if (summaryOnly && !hasRegistrationFieldChanged)
            {
                // Only summary uploads are skipped when nothing changed. Full backups are always
                // posted.
                Logger.Log(this, "Skipping stats - no change");

                // Faking the response, as we're not posting a response and we're '.Success' isn't a fundamental thing here
                return new StartupResponse() { Success = false, ServiceMessage = "Skipping stats - no change" };
            }

            // Only send the request if it's non-garage-size or garage size and summary == false
            StartupResponse response = await PerformGenericHttp<StartupResponse>(endpoint, new StringContent(jsonPayload, Encoding.UTF8, "application/json"), POST, false, "Unable to backup the garage due to an unexpected issue:", false);

            // Update change detection if necessary, otherwise further login will send stats again
            if (response.Success && (summaryOnly && (hasRegistrationFieldChanged)))
            {
                // The key is stored only after a successful summary upload. A failed post leaves
                // the old key, so the same data is retried next time.
                storageService.storeString(Constants.STORAGE_KEY_FOR_SUMMARY_GARAGE_STATS, endpoint + "::" + jsonPayload);
            }

            return response;
        }


        /// <summary>
        /// Writes the date under dateName, as a calendar date labelled UTC, and writes textValue
        /// under textName only when the date is present. With a null date neither property is
        /// written, even if textValue is set.
        /// </summary>
        private static void WriteCRDIfNotNull(JsonWriter writer, String dateName, String textName, DateTime? date = null, string textValue = null)
        {
            if (date != null)
            {
                writer.WritePropertyName(dateName);
                writer.WriteValue(DateTime.SpecifyKind(((DateTime)date).Date, DateTimeKind.Utc));

                if (textValue != null)
                {
                    writer.WritePropertyName(textName);
                    writer.WriteValue(textValue);
                }
            }
        }


        /// <summary>
        /// The restore request is a GET. The empty payload is not sent, and the app id is the only
        /// query parameter.
        /// </summary>
        public async Task<GarageRestoreResponse> GetGarageFromServer()
        {
            return await PerformGenericHttp<GarageRestoreResponse>(Constants.BASE_SERVICE_URL + "/rest/garage?appid=" + new KeyFactory().GetGalveTorAppKey(), CreateEmptyStringPostPayload(), GET, false, "Unable to restore the garage due to an unexpected issue:", false);
        }

        /// <summary>
        /// Returns the process-wide startup response. It refetches only when none is held or
        /// forceUpdate is true, and each refetch also applies server-driven constants and network
        /// monitor settings. The semaphore stops two callers from refreshing at once. The purchase
        /// manager is awaited before the semaphore is taken.
        /// </summary>
        public async Task<StartupResponse> GetStartupResponse(bool forceUpdate, bool isStartup)
        {

            // ALLOW LONGCHANGES TO COALESCE prior to doing anything to do with Purchases
            var purchaseManager = await NinjectKernel.Instance.kernel.Get<IObjectFactory>().GetPurchaseManager();

            // The try/finally ensures the semaphore is released even if the refresh throws.
            // Otherwise every later GetStartupResponse call would wait forever.
            await startupResponseSemaphore.WaitAsync();
            try
            {

            // refetch if forced or no shove
            if (lastStartupResponse == null | forceUpdate)
            {

                // Each refresh registers an app-start analytics event before the request, whether
                // or not the request succeeds.
                String appVersionAndBuildComposite = Constants.APP_VERSION + "-" + Constants.APP_BUILD;

                AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_APP_START, new Dictionary<string, string>{
                { "versionAppBuild", appVersionAndBuildComposite }, { "version", Constants.APP_VERSION }, { "appBuild", Constants.APP_BUILD }, { "platform", await getAppStorePlatformAsString(false) }
            });

                bool shouldLogPushToken = false;
                String pushToken = null;

                if (await PushManager.HasPushPermission()){
                    pushToken = PushManager.getPushToken();
                }

                String url = Constants.BASE_SERVICE_URL + "/rest/appStart";

                // The form body carries the app id, both platform strings, push details, the
                // version and build pair, and whether this is a startup call. A null push token is
                // placed in the form as is.
                List<KeyValuePair<string, string>> pairs = new List<KeyValuePair<string, string>>{
                    new KeyValuePair<string, string>("appid", new KeyFactory().GetGalveTorAppKey()),
                    new KeyValuePair<string, string>("platform", await getAppStorePlatformAsString(false)),
                    new KeyValuePair<string, string>("pushPlatform", await getAppStorePlatformAsString(true)),
                    new KeyValuePair<string, string>("pushDebug", shouldLogPushToken.ToString() ?? ""),
                    new KeyValuePair<string, string>("pushToken", pushToken),
                    new KeyValuePair<string, string>("isShove", "true"),
                    new KeyValuePair<string, string>("version", appVersionAndBuildComposite),
                    new KeyValuePair<string, string>("startup", isStartup.ToString() ?? "")
                };

                // we need to send in the purchase token to check for legacy premium purchases if application is first time launched.
                string purchaseToken = purchaseManager.GetPremiumLegacyPurchaseToken();
                // Each of the three purchase tokens is added only when the purchase manager
                // returns one, so the server receives only the token fields that apply.
                if (purchaseToken != null)
                {
                    pairs.Add(new KeyValuePair<string, string>("calriraJwt", purchaseToken));
                }
                // If premium subscription is active we want to send its token to server to check if there's any changes in subscription.
                string subscriptionToken = purchaseManager.GetPremiumSubPurchaseToken();
                if (subscriptionToken != null)
                {
                    pairs.Add(new KeyValuePair<string, string>("calriraPremSubJwt", subscriptionToken));
                }
                string lifetimeToken = purchaseManager.GetPremiumLifetimePurchaseToken();
                if (lifetimeToken != null)
                {
                    pairs.Add(new KeyValuePair<string, string>("calriraPremLifetimeJwt", lifetimeToken));
                }

                var content = new FormUrlEncodedContent(pairs);

                // Passing the app-start cache key means a cached httpCache entry can answer even a
                // forced refresh, until ClearStartupResponseCache flushes it. lastStartupResponse
                // is replaced by the result whether it succeeded or not.
                lastStartupResponse = await PerformGenericHttp<StartupResponse>(url, content, POST, false, "Unable to communicate to GalveTor during startup:", false, requestCacheKey: Constants.HTTP_CACHE_REQUEST_APP_START);

                // Server-driven constants and network monitoring are applied only from a
                // successful response. A failure leaves the previously applied settings in place.
                if (lastStartupResponse != null && lastStartupResponse.Success)
                {
                    Constants.SynchroniseConstantsWithStartupResponseOrDefaults(lastStartupResponse);

                    // The monitor is started with every threshold, the sample settings and the
                    // ping URL from the response. If the server turns monitoring off, a running
                    // monitor is stopped rather than left active.
                    if (lastStartupResponse.NetworkThresholds.NetworkMonitorEnabled)
                    {
                        NetworkStability.Current.EnableMonitor(
                            lastStartupResponse.NetworkThresholds.LatencyLowerThresholdMs,
                            lastStartupResponse.NetworkThresholds.LatencyUpperThresholdMs,
                            lastStartupResponse.NetworkThresholds.JitterLowerThresholdMs,
                            lastStartupResponse.NetworkThresholds.JitterUpperThresholdMs,
                            lastStartupResponse.NetworkThresholds.ErrorRateLowerThresholdPercentage,
                            lastStartupResponse.NetworkThresholds.ErrorRateUpperThresholdPercentage,
                            lastStartupResponse.NetworkThresholds.NSamples,
                            lastStartupResponse.NetworkThresholds.IntervalMs,
                            lastStartupResponse.NetworkThresholds.PingUrl,
                            lastStartupResponse.NetworkThresholds.ShowBannerEnabled
                        );
                    }
                    else if (NetworkStability.Current.IsNetworkMonitorEnabled)
                    {
                        NetworkStability.Current.DisableMonitor();
                    }
                }

                Logger.Log(this, string.Format("StartupResponse refreshed forceUpdate:{0} pseudo:{1}", forceUpdate, lastStartupResponse?.Auth?.IsPseudo));


            }
            else
            {
                // This branch makes no network call. It returns the held response, which may be an
                // earlier failure.
                Logger.Log(this, string.Format("StartupResponse returned cached pseudo:{0}", lastStartupResponse?.Auth?.IsPseudo));
            }

            }
            finally
            {
                startupResponseSemaphore.Release();
            }

            // Returns the field after the semaphore is released, so the value can be one that a
            // concurrent refresh wrote after this call's own work finished.
            return lastStartupResponse;
        }



        /// <summary>
        /// Posts the purchase data as a form. A null argument is sent as an empty calriraJwt value,
        /// and the platform is taken with the purchase-related flag set.
        /// </summary>
        public async Task<BaseServerResponse> SendPremiumInfoAsync(string originalJsonOrPurchaseToken)
        {

            String appVersionAndBuildComposite = Constants.APP_VERSION + "-" + Constants.APP_BUILD;

            string url = Constants.BASE_SERVICE_URL + "/rest/verifyPremiumReceipt";
            List<KeyValuePair<string, string>> pairs = new List<KeyValuePair<string, string>>{
                    new KeyValuePair<string, string>("appid", new KeyFactory().GetGalveTorAppKey()),
                    new KeyValuePair<string, string>("platform", await getAppStorePlatformAsString(true)),
                    new KeyValuePair<string, string>("version", appVersionAndBuildComposite),
                    new KeyValuePair<string, string>("calriraJwt", originalJsonOrPurchaseToken ?? "")
                };

            var content = new FormUrlEncodedContent(pairs);

            return await PerformGenericHttp<BaseServerResponse>(url, content, POST, false, "Unable to communicate to GalveTor when sending premium info:", false);
        }




        /// <summary>
        /// Reads the preferences with a GET. The empty payload is not transmitted.
        /// </summary>
        public async Task<MarketingPreferencesResponse> GetMarketingPreferences()
        {
            return await PerformGenericHttp<MarketingPreferencesResponse>(Constants.BASE_SERVICE_URL + "/rest/marketingPrefs?appid=" + new KeyFactory().GetGalveTorAppKey(), CreateEmptyStringPostPayload(), GET, false, "Unable to determine marketing preferences:", false);
        }
        public async Task<GdprDeleteUserResponse> GdprDeleteUser()
        {
            // Uses DELETE, which PerformGenericHttp sends without a body, so only the app id in
            // the query reaches the server.
            return await PerformGenericHttp<GdprDeleteUserResponse>(Constants.BASE_SERVICE_URL + "/rest/deleteUser?appid=" + new KeyFactory().GetGalveTorAppKey(), CreateEmptyStringPostPayload(), DELETE, false, "Unable to delete user:", false);
        }

        public async Task<BaseServerResponse> SetMarketingPreferences(MarketingPreferences marketingPreferences)
        {
            // Every preference is sent in the query string of a POST with an empty body.
            // loggingResponse is true, so the server reply is always logged.
            return await PerformGenericHttp<BaseServerResponse>(string.Format("{0}/rest/marketingPrefs?appid={1}&email-reminders={2}&vs={3}&part={4}&pass={5}&loc={6}&diag={7}",

                          Constants.BASE_SERVICE_URL, new KeyFactory().GetGalveTorAppKey(),
                          marketingPreferences.EmailReminders,
                          marketingPreferences.GalveTorMarketingPref, // GalveTor
                          marketingPreferences.PartnerMarketingPref, // Partners
                          marketingPreferences.ThirdPartyMarketingPref, // Selected 3rd parties
                          marketingPreferences.LocationMarketingPref, // Location based marketing
                          marketingPreferences.DiagnosticMarketingPref // Diagnostic info

            ), CreateEmptyStringPostPayload(), POST, true, "Unable to set your marketing preferences:", false);
        }

        public async Task<BaseServerResponse> RequestPasswordReset(String emailAddress)
        {
            // The email is escaped with Uri.EscapeDataString, so characters such as "+" or "@"
            // reach the server intact.
            return await PerformGenericHttp<BaseServerResponse>(Constants.BASE_SERVICE_URL + "/rest/requestPasswordReset?appid=" + new KeyFactory().GetGalveTorAppKey() + "&email=" + Uri.EscapeDataString(emailAddress), CreateEmptyStringPostPayload(), POST, false, "Unable to request password reset:", false);
        }



        public async Task<BaseServerResponse> SendLogFile(string bigLogString, string reason)
        {
            // The log text is the body, while the reason travels in the query unescaped.
            StringContent content = new StringContent(bigLogString);
            return await PerformGenericHttp<BaseServerResponse>(Constants.BASE_SERVICE_URL + "//rest/clientLogs?reason=" + reason, content, POST, false, "Unable to send log file:", true);
        }

        public async Task<ConfusedResponse> RequestConfusedQuote(String vehicleReg, String emailAddress, String pushToken)
        {
            string platform = await getAppStorePlatformAsString(true);
            // Only the email is escaped. IsDebugMode returns false, so pushDebug is always
            // "False", and the platform uses the push-related flag.
            return await PerformGenericHttp<ConfusedResponse>(string.Format("{0}/rest/confused?appid={1}&shouldFormatPrices=true&reg={2}&email={3}&pushToken={4}&pushPlatform={5}&pushDebug={6}&isShove=true", Constants.BASE_SERVICE_URL, new KeyFactory().GetGalveTorAppKey(), vehicleReg, Uri.EscapeDataString(emailAddress), pushToken, platform, IsDebugMode()), CreateEmptyStringPostPayload(), GET, false, "Unable to request quote: ", false);

        }

        /// <summary>
        /// Resolves the purchase manager and asks it for the store platform string. The flag
        /// selects the variant used for purchase-token checks and push registration rather than the
        /// general one.
        /// </summary>
        private async Task<String> getAppStorePlatformAsString(bool isForInAppPurchaseTokenVerifyOrPushRelated)
        {
            var purchaseManager = await NinjectKernel.Instance.kernel.Get<IObjectFactory>().GetPurchaseManager();
            return await purchaseManager.GetAppStorePlatformAsString(isForInAppPurchaseTokenVerifyOrPushRelated);
        }


        /// <summary>
        /// Fetches a quote by the id received with a push notification. reg and id are placed in
        /// the query as passed.
        /// </summary>
        public async Task<ConfusedResponse> RetrieveConfusedQuickQuote(String reg, String id)
        {
            return await PerformGenericHttp<ConfusedResponse>(Constants.BASE_SERVICE_URL + "/rest/confused/collectByPushId?appid=" + new KeyFactory().GetGalveTorAppKey() + "&reg=" + reg + "&quickQuoteId=" + id, CreateEmptyStringPostPayload(), GET, false, "Unable to retrieve quote by push id:", false);
        }

        /// <summary>
        /// Always returns false, so every request that reports debug mode sends "False".
        /// </summary>
        public static bool IsDebugMode()
        {
            return false;
        }

        public async Task<ConfusedResponse> RequestConfusedGuest(String vehicleReg, int age, int mileage, int yrsNCB, bool NCBProtected, String location)
        {
            // The int and bool arguments are formatted by string.Format, so ncbProtected arrives
            // as "True" or "False". The postcode is not escaped.
            return await PerformGenericHttp<ConfusedResponse>(string.Format("{0}/rest/confused?appid={1}&shouldFormatPrices=true&reg={2}&age={3}&mileage={4}&ncbYears={5}&ncbProtected={6}&postcode={7}", Constants.BASE_SERVICE_URL, new KeyFactory().GetGalveTorAppKey(), vehicleReg, age, mileage, yrsNCB, NCBProtected, location), CreateEmptyStringPostPayload(), GET, false, "Unable to request guide price: ", false);
        }

        public async Task<BaseServerResponse> SubmitUxAnalytic(String analytic, bool userHasPremium = false)
        {
            // The request is sent only when network status is not None. Otherwise a synthetic
            // failure is returned without touching the network, and the cookie refresh and auth
            // processing are skipped.
            if (NetworkStability.Current.Status != NetworkStatus.None)
            {
                BaseServerResponse response = await PerformGenericHttp<BaseServerResponse>(string.Format("{0}/rest/uxanalytic?appid={1}&analytic={2}&separateStatsForPremium={3}", Constants.BASE_SERVICE_URL, new KeyFactory().GetGalveTorAppKey(), analytic, userHasPremium), CreateEmptyStringPostPayload(), POST, false, "Unable to submit UX Analytic '" + analytic + "':", false);

                // Server-reported failures are logged with their message and still returned to the
                // caller unchanged.
                if (!response.Success)
                {
                    Logger.Log(this, "Unable to persist UX Analytic:" + analytic + " reason:" + response.ServiceMessage);
                }

                return response;

            }
            else
            {
                Logger.Log(this, "Unable to persist UX Analytic:" + analytic + " reason:no internet present");
                //Standard pattern is to create an new empty result of the type requested and set success and a message to differentiate the services message from a real error:
                return await Task.FromResult(new BaseServerResponse
                {
                    Success = false,
                    ServiceMessage = "No internet - can't submit analytic at this time"
                });
            }

        }

        /// <summary>
        /// Uploads a photo as base64 for number-plate recognition. A null photo returns a failure
        /// at once. The content type comes from the file extension, like the garage photo backup.
        /// </summary>
        public async Task<AnprResponse> ProcessCloudAnpr(MediaFile photo)
        {

            // Need to get the photo's local path and upload to server to obtain the ID that the server assigns
            if (photo == null)
            {
                Logger.Log(this, "ProcessCloudAnpr skipping because no anprPath");
                return new AnprResponse() { Success = false, ServiceMessage = "Unable to process photo for ANPR" };
            }

            var content = new StringContent(featureService.getBase64ForPhoto(photo), Encoding.UTF8, getMediaType(photo.Path));

            AnprResponse response = await PerformGenericHttp<AnprResponse>(Constants.BASE_SERVICE_URL + "/rest/anpr?appid=" + new KeyFactory().GetGalveTorAppKey(), content, POST, false, "Unable to perform ANPR due to an unexpected issue:", false);

            content = null;

            return response;
        }

        public async Task<VinCheckResponse> GetVinCheckCount(VelmeVikModel velmeVikModel)
        {
            // LatestCheck must be non-null. Its server date is converted to UTC and formatted with
            // the invariant culture as year-month-day, "T", then hours, minutes, seconds and
            // milliseconds, so the format does not depend on the device locale.
            string serverDate = velmeVikModel.LatestCheck.ServerDate.ToUniversalTime().ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff", System.Globalization.CultureInfo.InvariantCulture);

            return await PerformGenericHttp<VinCheckResponse>(Constants.BASE_SERVICE_URL + "/rest/vehicleCheck/vin?appid=" + new KeyFactory().GetGalveTorAppKey() + "&reg=" + velmeVikModel.VehicleDetails.Registration + "&serverDate=" + serverDate, CreateEmptyStringPostPayload(), GET, false, "Unable to query VIN details due to an unexpected issue:", false);
        }


        /// <summary>
        /// Same query as GetVinCheckCount plus the user-supplied VIN, sent as a POST with an empty
        /// JSON body and the VIN unescaped.
        /// </summary>
        public async Task<VinCheckResponse> GetVinCheckVerification(VelmeVikModel velmeVikModel, string userSuppliedVin)
        {
            string serverDate = velmeVikModel.LatestCheck.ServerDate.ToUniversalTime().ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff", System.Globalization.CultureInfo.InvariantCulture);

            return await PerformGenericHttp<VinCheckResponse>(Constants.BASE_SERVICE_URL + "/rest/vehicleCheck/vin?appid=" + new KeyFactory().GetGalveTorAppKey() + "&reg=" + velmeVikModel.VehicleDetails.Registration + "&serverDate=" + serverDate + "&vin=" + userSuppliedVin, CreateEmptyStringPostPayload(), POST, false, "Unable to verify VIN due to an unexpected issue:", false);
        }


    }
}
