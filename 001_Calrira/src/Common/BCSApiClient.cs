using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Diagnostics;
using System.Reflection;


/*
 *  This is an API client for the Calrira Connected Service
 */

namespace Calrira.Common
{
    internal class BCSApiClient
    {
        protected readonly string appId;
        protected readonly string platform;
        private readonly ILogger logger;
        private readonly string installId;
        private readonly IAnalytics analytics;
        protected readonly string baseUrl;
        protected readonly TimeSpan[] retryWaitPeriods;
        protected IHttpClient httpClient { get; }
        protected string billingomClientVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();

        public BCSApiClient(string baseUrl, string appId, string platformAndApiVersion, ILogger logger, string mobilePlatformVersion, string installId, string mobileAppVersion, IAnalytics analytics, IHttpClient httpClient)
        {
            this.httpClient = httpClient;
            this.httpClient.DefaultRequestHeaders.Add("Mobile-App-Version", mobileAppVersion);
            this.httpClient.DefaultRequestHeaders.Add("Calrira-Client-Version", billingomClientVersion);
            this.httpClient.DefaultRequestHeaders.Add("Calrira-Mobile-Platform-Version", mobilePlatformVersion);
            this.httpClient.DefaultRequestHeaders.Add("Calrira-Client-Install-Id", installId);
            this.httpClient.Timeout = TimeSpan.FromSeconds(Constants.NETWORK_TIMEOUT_SECONDS);
            this.appId = appId;
            this.platform = platformAndApiVersion;
            this.logger = logger;
            this.installId = installId;
            this.analytics = analytics;
            this.baseUrl = baseUrl + "/" + platformAndApiVersion + "/purchases/" + appId;
            this.retryWaitPeriods = new TimeSpan[] {TimeSpan.FromMilliseconds(500), TimeSpan.FromMilliseconds(1000), TimeSpan.FromMilliseconds(1500)};
        }

        /// <summary>
        /// Use the Refresh() API to "refresh" the expiry dates on purchase receipts (aka keep them
        /// valid if the user is using your app without the need to connect to the platform app store).
        /// </summary>
        /// <param name="jwts">A list of JWT representing (Apple or Google) purchases</param>
        /// <param name="userId">An optional userId.</param>
        /// <returns>A list of JWT containing refreshed purchases</returns>
        public async Task<IList<string>> RefreshPurchases(IList<string> jwts, string userId = null)
        {
            var request = new RefreshRequest
            {
                PurchaseTokens = jwts
            };

            var headers = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("x-user-id", userId),
                new KeyValuePair<string, string>("x-install-id", installId)
                // We don't need the moble-app-version/platform as they are in DefaultRequestHeaders already and just get appended
            };

            var endpoint = "/refresh";

            var response = await Post<RefreshResponse>(baseUrl + endpoint, request, endpoint, headers);

            return response.PurchaseTokens;
        }

        internal async Task<T> Post<T>(string url, Object requestBody, string eventName, List<KeyValuePair<string, string>> headers = null)
        {
            var attempt = 0;
            HttpResponseMessage response;
            Boolean transientError;
            string result;
            // Create a stopwatch for analytics/monitoring                    
            var stopwatch = new Stopwatch();
            stopwatch.Start();

            do
            {
                var request = new HttpRequestMessage(HttpMethod.Post, url);

                if (headers != null)
                {
                    foreach (var header in headers)
                    {
                        if (header.Value != null)
                        {
                            request.Headers.Add(header.Key, header.Value);
                        }
                    }
                }

                request.Content = new StringContent(JsonConvert.SerializeObject(requestBody), Encoding.UTF8, "application/json");

                response = await httpClient.SendAsync(request);

                result = await response.Content.ReadAsStringAsync();

                stopwatch.Stop();

                // Define situations when we need to retry
                transientError =
                    result.Contains("does not have Google Developer Service Account API access") ||
                    result.Contains("Bad or missing appleSharedSecret");

                // spin the clock down between tries
                if (transientError)
                {
                    await Task.Delay(retryWaitPeriods[attempt]);
                }
            }
            while (transientError && ++attempt < Constants.NETWORK_RETRIES_MAX);

            // This will everything we've got on the response
            if (!response.IsSuccessStatusCode)
            {
                throw new HttpRequestException(result);
            }

            var t = JsonConvert.DeserializeObject<T>(result);

            return t;
        }


        public async Task<(IList<string> purchaseTokens, bool alreadyAssociated)> SyncPurchases(string userId, List<string> jwts, bool reassociate)
        {
            var request = new PurchasesSynchRequest
            {
                PurchaseTokens = jwts,
                Reassociate = reassociate
            };

            var headers = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("x-user-id", userId),
                new KeyValuePair<string, string>("x-install-id", installId)
                // mobile-app-version and platform need to be sent but are set once in the DefaultRequestHeaders of sender
            };

            var endpoint = "/sync";

            var syncUrl = baseUrl + "/users/" + userId + endpoint;

            var response = await Post<PurchasesSynchResponse>(syncUrl, request, endpoint, headers);
            return (response.PurchaseTokens, response.AlreadyAssociated);
        }
    }
}
