/*
 * Defines request and response shapes for a backend service, and a client that posts them for
 * Google purchases. Each call wraps its input in a request object, posts it with the inherited
 * Post to baseUrl plus a fixed path, and returns one field of the typed response. Restore sends a
 * batch of signed purchases with a user header, while verify and delivered each send a single
 * item.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Calrira.Common;

namespace Calrira
{
    /// <summary>
    /// Pairs a Google purchase's original JSON with its signature, so that both travel together in
    /// verify and restore requests.
    /// </summary>
    internal class GoogleSignedPurchase
    {
        public string Signature { get; set; }
        public string OriginalJson { get; set; }
    }

    internal class GoogleVerifyRequest
    {
        public GoogleSignedPurchase SignedPurchase { get; set; }
    }

    internal class GoogleVerifyResponse
    {
        public string PurchaseToken { get; set; }
    }

    internal class GoogleRestoreRequest
    {
        public IList<GoogleSignedPurchase> SignedPurchases { get; set; }
        public bool Reassign { get; set;}
    }

    internal class GoogleRestoreResponse
    {
        public IList<string> PurchaseTokens { get; set; }
        public bool AlreadyAssigned { get; set; }
    }

    internal class GooglePurchaseDeliveredRequest
    {
        public string PurchaseToken { get; set; }
    }
    
    internal class GooglePurchaseDeliveredResponse
    {
        public string PurchaseToken { get; set; }
    }
    
    internal class GoogleBCSApiClient : BCSApiClient
    {
        public GoogleBCSApiClient(string baseUrl, string packageName, string platform, ILogger logger, string mobilePlatformVersion, string installId, string mobileAppVersion, IAnalytics analytics, IHttpClient httpClient) : base(baseUrl, packageName, platform, logger, mobilePlatformVersion, installId, mobileAppVersion, analytics, httpClient)
        {
        }

        /// <summary>
        /// Sends every signed purchase in one "/restore" call. Returns the server's list of
        /// purchase tokens together with its AlreadyAssigned flag, and passes reassign through
        /// unchanged.
        /// </summary>
        public async Task<(IList<string> purchaseToken, bool alreadyAssigned)> CalriraRestore(IList<GoogleSignedPurchase> signedPurchases, string userId = null, bool reassign = false)
        {
            var request = new GoogleRestoreRequest
            {
                SignedPurchases = signedPurchases,
                Reassign = reassign
            };

            // The user id goes in an "x-user-id" header, not in the body. With the default
            // argument the header value is null.
            var headers = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("x-user-id", userId) };

            const string endpoint = "/restore";
            // The bare path is passed alongside the full URL; the verify and delivered calls do
            // the same but send null headers.
            var response = await Post<GoogleRestoreResponse>(baseUrl + endpoint, request, endpoint, headers);
            return (response.PurchaseTokens, response.AlreadyAssigned);
        }

        /// <summary>
        /// Posts one signed purchase to "/verify" and returns the purchase token from the response.
        /// </summary>
        public async Task<string> VerifyPurchase(GoogleSignedPurchase signedPurchase)
        {
            var request = new GoogleVerifyRequest
            {
                SignedPurchase = signedPurchase
            };

            const string endpoint = "/verify";
            var response = await Post<GoogleVerifyResponse>(baseUrl + endpoint, request, endpoint, null);
            return response.PurchaseToken;
        }
        
        /// <summary>
        /// Posts a purchase token to "/delivered" and returns the token carried in the response.
        /// </summary>
        public async Task<string> PurchaseDelivered(string purchaseToken)
        {
            var request = new GooglePurchaseDeliveredRequest()
            {
                PurchaseToken = purchaseToken
            };

            const string endpoint = "/delivered";
            var response = await Post<GooglePurchaseDeliveredResponse>(baseUrl + endpoint, request, endpoint, null);
            return response.PurchaseToken;
        }
    }
}
