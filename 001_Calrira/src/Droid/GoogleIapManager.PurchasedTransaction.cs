#nullable enable

using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Calrira.Droid.BillingClientAdaptor;

namespace Calrira.Droid
{
    public sealed partial class GoogleIapManager
    {
        /// <summary>
        /// A purchase the store reports as Purchased is verified with the purchase server and its
        /// signed token kept in the cache. When the server cannot be reached, a local unsigned
        /// purchase is kept instead and reported as a network error. The handler hears either.
        /// </summary>
        private async Task HandlePurchasedTransaction(global::Android.BillingClient.Api.Purchase purchase)
        {
            var productId = purchase.ToProductId();
            var signedPurchase = new GoogleSignedPurchase
            {
                OriginalJson = Convert.ToBase64String(Encoding.UTF8.GetBytes(purchase.OriginalJson)),
                Signature = purchase.Signature
            };

            CalriraPurchase? calriraPurchase;
            var status = PurchaseStatus.Purchased;
            try
            {
                var purchaseToken = await googleBcsApiClient!.VerifyPurchase(signedPurchase);
                purchaseCache.AddOrReplace(purchaseToken);
                calriraPurchase = purchaseConverter.DecodeCalriraPurchase(purchaseToken);
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
            {
                logger?.LogError($"Verify failed for {productId} - keeping a fallback purchase", e);
                calriraPurchase = CreateFallbackPurchase(purchase);
                purchaseCache.AddOrReplace(calriraPurchase.PurchaseToken);
                status = PurchaseStatus.NetworkError;
            }

            purchaseHandler?.PurchaseEventHandler(productId, calriraPurchase, status);
        }
    }
}
