/*
 * Wraps the Google Play BillingClient so callers get awaitable, retried billing calls and a .NET
 * event for purchase updates. The constructor builds the client with PurchasesUpdatedListener
 * attached and pending purchases enabled, then creates one Polly retry policy per result type, all
 * sharing the same wait intervals. Each billing request runs inside its policy: it first awaits
 * CheckAndReconnect, which starts a connection through the shared tcsConnect source when the
 * client is not ready, and then issues the request. Results with a retryable response code are
 * retried. The query methods throw on a final non-Ok result, while acknowledge, consume and launch
 * return the code to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.BillingClient.Api;
using Android.Content;
using Calrira.Common;
using Polly;
using Polly.Retry;

namespace Calrira.Droid.BillingClientAdaptor
{
    internal class BillingClientAdaptor : IBillingClientAdaptor
    {
        /// <summary>
        /// Built once in the constructor and shared by every call; its IsReady flag decides whether
        /// CheckAndReconnect must connect first.
        /// </summary>
        private BillingClient client { get; set; }
        private ILogger logger;

        /// <summary>
        /// Polly's HandleResult is typed, so each billing result type needs its own policy even
        /// though the retry rule and intervals are the same.
        /// </summary>
        private readonly AsyncRetryPolicy<QueryPurchasesResult> queryPurchasesResultPolicy;
        private readonly AsyncRetryPolicy<QueryPurchaseHistoryResult> queryPurchaseHistoryResultPolicy;       
        private readonly AsyncRetryPolicy<BillingResult> billingResultPolicy;
        private readonly AsyncRetryPolicy<ConsumeResult> consumeResultPolicy;
        private readonly AsyncRetryPolicy<QueryProductDetailsResult> queryProductDetailsResultPolicy;

        /// <summary>
        /// Completion source for the connection attempt in progress; StartConnection replaces it
        /// each time the client is not ready.
        /// </summary>
        private TaskCompletionSource<bool> tcsConnect;

        /// <summary>
        /// Invoked on every billing flow launch, so the flow uses whichever Activity the resolver
        /// returns at that moment rather than one captured here.
        /// </summary>
        private Func<Activity> activityResolver;

        private Android.Content.Context Context => Android.App.Application.Context;

        public event IBillingClientAdaptor.OnPurchasesUpdatedHandler OnPurchasesUpdated;

        private Activity CurrentActivity => activityResolver.Invoke();

        public BillingClientAdaptor(ILogger logger, Func<Activity> activityResolver)
        {
            this.logger = logger;
            this.activityResolver = activityResolver;

            var builder = BillingClient.NewBuilder(Context);
            builder.SetListener(PurchasesUpdatedListener);
            client = builder.EnablePendingPurchases().Build();

            // Four waits mean at most four retries after the first attempt, five calls in all,
            // with 100+500+1000+1500 = 3100 ms of waiting in the worst case. When retries run out,
            // the policy hands back the last result rather than throwing.
            var retryIntervals = new TimeSpan[] {
                TimeSpan.FromMilliseconds(100), 
                TimeSpan.FromMilliseconds(500), 
                TimeSpan.FromMilliseconds(1000),
                TimeSpan.FromMilliseconds(1500),
            };

            // These policies handle results only, not exceptions, so anything thrown inside the
            // delegate, such as the connection failure from CheckAndReconnect, ends the call at
            // once with no retry.
            queryPurchasesResultPolicy = Policy
            .HandleResult<QueryPurchasesResult>(result => IsRetryable(result.Result.ResponseCode))
            .WaitAndRetryAsync(retryIntervals, onRetry: (exception, waitTime, retryCount, context) =>
            {
                this.logger?.LogInformation($"QueryPurchasesResult: retry count:{retryCount}, wait time: {waitTime.TotalMilliseconds}");
            });

            queryPurchaseHistoryResultPolicy = Policy
           .HandleResult<QueryPurchaseHistoryResult>(result => IsRetryable(result.Result.ResponseCode))
           .WaitAndRetryAsync(retryIntervals, onRetry: async (exception, waitTime, retryCount, context) =>
           {
               this.logger?.LogInformation($"QueryPurchaseHistoryResult: retry count:{retryCount}, wait time: {waitTime.TotalMilliseconds}");
           });

            // Shared by AcknowledgePurchase and LaunchBillingFlow, since both produce a plain
            // BillingResult.
            billingResultPolicy = Policy
           .HandleResult<BillingResult>(result => IsRetryable(result.ResponseCode))
           .WaitAndRetryAsync(retryIntervals, onRetry: async (exception, waitTime, retryCount, context) =>
           {
               this.logger?.LogInformation($"ConsumeResult: retry count:{retryCount}, wait time: {waitTime.TotalMilliseconds}");
           });

            consumeResultPolicy = Policy
           .HandleResult<ConsumeResult>(result => IsRetryable(result.BillingResult.ResponseCode))
           .WaitAndRetryAsync(retryIntervals, onRetry: async (exception, waitTime, retryCount, context) =>
           {
               this.logger?.LogInformation($"ConsumeResult: retry count:{retryCount}, wait time: {waitTime.TotalMilliseconds}");
           });

            queryProductDetailsResultPolicy = Policy
           .HandleResult<QueryProductDetailsResult>(result => IsRetryable(result.Result.ResponseCode))
           .WaitAndRetryAsync(retryIntervals, onRetry: async (exception, waitTime, retryCount, context) =>
           {
               this.logger?.LogInformation($"QueryProductDetailsResult: retry count:{retryCount}, wait time: {waitTime.TotalMilliseconds}");
           });
        }

        /// <summary>
        /// Logs every non-Ok code as an error, including ones that are not retried. Error,
        /// ServiceUnavailable, ServiceTimeout, ServiceDisconnected and BillingUnavailable return
        /// true. Ok and any other code, for example UserCanceled, return false and end the retry
        /// loop.
        /// </summary>
        private bool IsRetryable(BillingResponseCode responseCode)
        {
            if (responseCode != BillingResponseCode.Ok)
            {
                logger?.LogError($"responseCode={responseCode}:{(int)responseCode}");
            }

            switch (responseCode)
            {
                case BillingResponseCode.Error:
                case BillingResponseCode.ServiceUnavailable:
                    return true;
                default:
                    return responseCode switch
                    {
                        BillingResponseCode.ServiceTimeout or BillingResponseCode.ServiceDisconnected => true,
                        _ => responseCode == BillingResponseCode.BillingUnavailable,
                    };
            }
        }

        /// <summary>
        /// When the client is already ready, returns a completed true task without touching
        /// tcsConnect. Otherwise the returned task completes only when the billing library calls
        /// onBillingSetupFinished, with true for Ok and false for any other code.
        /// </summary>
        public Task<bool> StartConnection()
        {
            logger?.LogInformation($"BillingClientAdaptor: StartConnectAsync()");

            if (!client.IsReady)
            {
                // A caller still awaiting the previous attempt gets a cancellation instead of
                // waiting on a source that will never be completed.
                tcsConnect?.TrySetCanceled();
                tcsConnect = new TaskCompletionSource<bool>();

                client.StartConnection(
                    onBillingSetupFinished: billingResult =>
                    {
                        var success = billingResult.ResponseCode == BillingResponseCode.Ok;
                        if (success)
                        {
                            logger?.LogInformation("BillingClientAdaptor: Connected");
                        }
                        else
                        {
                            logger?.LogInformation($"BillingClientAdaptor: Failed to Connect : {billingResult.ResponseCode} - {billingResult.DebugMessage}");
                        }
                        // TrySetResult does not throw if the source was already canceled or
                        // completed, so a late or repeated setup callback is harmless.
                        tcsConnect.TrySetResult(success);
                    },
                    onBillingServiceDisconnected: () =>
                    {
                        // Reconnection is lazy. IsReady turns false, and the next request's
                        // CheckAndReconnect starts a new connection.
                        logger?.LogInformation("BillingClientAdaptor: Lost connection... Next api call will trigger reconnect");
                        // do nothing and allow reconnect to be triggered on next api call
                    }
               );

                return tcsConnect.Task;
            }
            else
            {
                return Task.FromResult<bool>(true);
            }
        }

        /// <summary>
        /// Explicit interface implementation, so it is callable only through IBillingClientAdaptor.
        /// The client may be reconnected later by any request through CheckAndReconnect.
        /// </summary>
        void IBillingClientAdaptor.EndConnection()
        {
            logger?.LogInformation("IBillingClientAdaptor.EndConnection");
            client?.EndConnection();
        }

        /// <summary>
        /// Runs at the start of every policy delegate. A failed connection throws ICalriraException
        /// with ServiceUnavailable, and because the policies ignore exceptions, that failure
        /// surfaces to the caller straight away.
        /// </summary>
        private async Task CheckAndReconnect()
        {
            if (!client.IsReady)
            {
                var success = await StartConnection();

                if (!success)
                {
                    throw new ICalriraException(Constants.GOOGLE_PLAY_CONNECTION_ERROR, ICalriraError.ServiceUnavailable);
                }

                logger?.LogInformation("CheckAndReconnect - connected");
            }
        }
     
        /// <summary>
        /// Returns the purchases only for a final Ok code. Any other code, or a null result,
        /// becomes a generic Exception that carries the code.
        /// </summary>
        async Task<IEnumerable<Purchase>> IBillingClientAdaptor.QueryPurchases(string skuType)
        {
            logger?.LogInformation("BillingClientAdaptor: QueryPurchases()");

            // The params are rebuilt on each attempt, and each attempt first rechecks the
            // connection.
            var result = await queryPurchasesResultPolicy.ExecuteAsync(
                async () =>
                {
                    await CheckAndReconnect();

                    var queryPurchasesParams =
                        QueryPurchasesParams.NewBuilder()
                        .SetProductType(skuType)
                        .Build();

                    return await client.QueryPurchasesAsync(queryPurchasesParams);
                });

            logger?.LogInformation($"BillingClientAdaptor: QueryPurchases: {result?.Result?.ResponseCode}");

            if (result?.Result?.ResponseCode == BillingResponseCode.Ok)
            {
                return result?.Purchases;
            }

            throw new Exception($"BillingClientAdaptor: Failed getting purchases: Response Code={result?.Result?.ResponseCode}");
        }

        /// <summary>
        /// Same pattern as QueryPurchases, but the exception also includes the library's debug
        /// message.
        /// </summary>
        public async Task<IEnumerable<PurchaseHistoryRecord>> QueryPurchaseHistory(string skuType)
        {
            logger?.LogInformation("BillingClientAdaptor: QueryPurchaseHistory()");

            var result = await queryPurchaseHistoryResultPolicy.ExecuteAsync(
                async () =>
                {
                    await CheckAndReconnect();
                    return await client.QueryPurchaseHistoryAsync(skuType);
                });

            if (result?.Result?.ResponseCode == BillingResponseCode.Ok)
            {
                return result?.PurchaseHistoryRecords;
            }

            throw new Exception($"BillingClientAdaptor: Failed getting purchase history: Response Code={result?.Result?.ResponseCode}, Response Debug={result?.Result?.DebugMessage}");
        }

        /// <summary>
        /// Does not throw on a non-Ok code. The caller must check the returned code, which is the
        /// one from the last attempt after any retries.
        /// </summary>
        async Task<BillingResponseCode> IBillingClientAdaptor.AcknowledgePurchase(string purchaseToken)
        {
            logger?.LogInformation("BillingClientAdaptor: AcknowledgePurchase()");

            var result = await billingResultPolicy.ExecuteAsync(
                async () =>
                {
                    await CheckAndReconnect();

                    var acknowledgePurchaseParams =
                        AcknowledgePurchaseParams.NewBuilder()
                            .SetPurchaseToken(purchaseToken)
                            .Build();

                    return await client.AcknowledgePurchaseAsync(acknowledgePurchaseParams);
                });

            return result.ResponseCode;
        }

        /// <summary>
        /// Returns the code from the ConsumeResult's BillingResult after retries. Non-Ok codes are
        /// returned, not thrown.
        /// </summary>
        public async Task<BillingResponseCode> ConsumePurchase(string purchaseToken)
        {
            var result = await consumeResultPolicy.ExecuteAsync(
                async () =>
                {
                    await CheckAndReconnect();

                    var consumeParams =
                        ConsumeParams.NewBuilder()
                            .SetPurchaseToken(purchaseToken)
                            .Build();

                    return await client.ConsumeAsync(consumeParams);
                });

            return result.BillingResult.ResponseCode;
        }

        /// <summary>
        /// Sends one Product entry per id, all with the same product type. The returned list comes
        /// straight from the library on Ok, and any other final code throws.
        /// </summary>
        public async Task<IList<ProductDetails>> QueryProductDetailsAsync(string skuType, IList<string> productIds)
        {
            logger?.LogInformation("QuerySkuDetailsAsync");

            var queryProductDetailsResult = await queryProductDetailsResultPolicy.ExecuteAsync(
                async () =>
                {
                    await CheckAndReconnect();

                    logger?.LogInformation($"Creating skuDetailsParams - {skuType}");
                    var productList = new List<QueryProductDetailsParams.Product>();

                    // The product list is rebuilt inside the delegate, so each retry sends a
                    // freshly built request.
                    foreach (var productId in productIds)
                    {
                        var product =
                            QueryProductDetailsParams.Product.NewBuilder()
                                .SetProductType(skuType)
                                .SetProductId(productId)
                                .Build();

                        productList.Add(product);
                    }

                    var productDetailsParams =
                        QueryProductDetailsParams.NewBuilder()
                            .SetProductList(productList)
                            .Build();

                    logger?.LogInformation("Calling client.QueryProductDetailsAsync");

                    return await client.QueryProductDetailsAsync(productDetailsParams);
                });

            if (queryProductDetailsResult.Result.ResponseCode == BillingResponseCode.Ok)
            {
                logger?.LogInformation("QueryProductDetailsAsync OK");
                return queryProductDetailsResult.ProductDetails;
            }
            else
            {
                throw new Exception($"QuerySkuDetailsAsync response: {queryProductDetailsResult.Result.ResponseCode}");
            }
        }

        /// <summary>
        /// Nests one policy inside another: each attempt of the outer billingResultPolicy calls
        /// QueryProductDetailsAsync, which runs its own retry policy. An exception from that query
        /// escapes the outer policy unretried, because the outer policy handles only results.
        /// </summary>
        public async Task<BillingResponseCode> LaunchBillingFlow(string productType, string productId)
        {
            logger?.LogInformation($"LaunchBillingFlow({productType}, {productId})");

            var billingResult = await billingResultPolicy.ExecuteAsync(
                async () =>
                {
                    await CheckAndReconnect();

                    // Note: Hard coded to single subscription/inapp type at this time
                    var productDetailsList = await QueryProductDetailsAsync(
                        productType, new List<string> { productId });

                    var productDetails = productDetailsList.FirstOrDefault();

                    // Only the first detail is used, and it must match the requested id. Otherwise
                    // an ArgumentException is thrown, which the policy does not retry.
                    if (productDetails == null || productDetails.ProductId != productId)
                    {
                        throw new ArgumentException($"LaunchBillingFlow() - ProductId not found in details: {productId}");
                    }

                    logger?.LogInformation($"LaunchBillingFlow() {productDetails.ToSummary()}");

                    var productDetailsParamsBuilder = BillingFlowParams.ProductDetailsParams.NewBuilder();
                    productDetailsParamsBuilder.SetProductDetails(productDetails);

                    // For subscriptions, the first subscription offer's token is passed. If there
                    // are no offers, the null-conditional chain passes null.
                    if (productType == BillingClient.SkuType.Subs)
                    {
                        productDetailsParamsBuilder.SetOfferToken(productDetails.GetSubscriptionOfferDetails()?.FirstOrDefault()?.OfferToken);
                    }

                    var productDetailsParams = productDetailsParamsBuilder.Build();

                    var productDetailsParamsList = new List<BillingFlowParams.ProductDetailsParams>
                    {
                        productDetailsParams
                    };

                    var billingFlowParams = BillingFlowParams.NewBuilder()
                        .SetProductDetailsParamsList(productDetailsParamsList).Build();

                    // The returned result only says whether the purchase screen launched. The
                    // purchase outcome itself arrives later through PurchasesUpdatedListener.
                    return client.LaunchBillingFlow(CurrentActivity, billingFlowParams);
                });

            // A failed launch is logged and returned rather than thrown, so callers branch on the
            // code.
            if (billingResult.ResponseCode != BillingResponseCode.Ok)
            {
                logger?.LogInformation(
                    $"LaunchBillingFlow({productType}, {productId}) Failed: ResponseCode: {billingResult.ResponseCode}, " +
                    $"DebugMessage: {billingResult.DebugMessage}");
            }
            else
            {
                logger?.LogInformation(
                    $"LaunchBillingFlow() OK");
            }
            return billingResult.ResponseCode;
        }

        /// <summary>
        /// Registered as the client's listener in the constructor and called by the billing
        /// library. It logs the update and then forwards the same arguments to OnPurchasesUpdated.
        /// </summary>
        public void PurchasesUpdatedListener(BillingResult billingResult, IList<Purchase> purchases)
        {
            // Building the log text is wrapped in try/catch, so an exception while formatting
            // purchases cannot stop the event from being raised below.
            try
            {
                var purchasesStr = string.Empty;
                // A null purchases list is logged as text and still passed on unchanged, so
                // subscribers must handle null.
                if (purchases != null)
                {
                    foreach (var p in purchases)
                    {
                        purchasesStr += p.ToDebugMessage() + "\n";
                    }
                }
                else
                {
                    purchasesStr = "null purchases";
                }

                logger?.LogInformation($"OnPurchasesUpdatedInternal() ResponseCode: {billingResult.ResponseCode}, DebugMessage: {billingResult.DebugMessage}, Purchases: {purchasesStr}");
            }
            catch (Exception x)
            {
                logger?.LogInformation($"Exception logging purchase data: {x.DumpException()}");
            }

            logger?.LogDebug($"OnPurchasesUpdated null? :{OnPurchasesUpdated == null}");
            logger?.LogDebug($"OnPurchasesUpdated GetInvocationListCount:{OnPurchasesUpdated?.GetInvocationList().Count()}");

            // The null-conditional invoke means an update is silently dropped when no handler is
            // subscribed.
            OnPurchasesUpdated?.Invoke(billingResult: billingResult, purchases: purchases);
        }

        /// <summary>
        /// Reports only the current IsReady state. It does not attempt a connection, so it can
        /// return false before the first request triggers CheckAndReconnect.
        /// </summary>
        bool IBillingClientAdaptor.IsBillingAvailable()
        {
            return client.IsReady;
        }
    }
}
