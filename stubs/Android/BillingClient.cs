// Stand-in for Google Play Billing's BillingClient (Xamarin binding shape, namespace Android.BillingClient.Api):
// the client, its builder, results and request parameter builders that Calrira calls. Every answer comes
// from PlayStore.Current (BillingPlayStore.cs), which by default is the unpaid store.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;

namespace Android.BillingClient.Api
{
    public enum BillingResponseCode
    {
        ServiceTimeout = -3,
        FeatureNotSupported = -2,
        ServiceDisconnected = -1,
        Ok = 0,
        UserCanceled = 1,
        ServiceUnavailable = 2,
        BillingUnavailable = 3,
        ItemUnavailable = 4,
        DeveloperError = 5,
        Error = 6,
        ItemAlreadyOwned = 7,
        ItemNotOwned = 8
    }

    public class BillingResult
    {
        public BillingResult(BillingResponseCode responseCode, string debugMessage = "")
        {
            ResponseCode = responseCode;
            DebugMessage = debugMessage;
        }

        public BillingResponseCode ResponseCode { get; }
        public string DebugMessage { get; }
    }

    public class BillingClient
    {
        public static class SkuType
        {
            public const string Inapp = "inapp";
            public const string Subs = "subs";
        }

        public class Builder
        {
            private readonly Context context;
            private Action<BillingResult, IList<Purchase>> listener;

            internal Builder(Context context)
            {
                this.context = context;
            }

            public Builder SetListener(Action<BillingResult, IList<Purchase>> listener)
            {
                this.listener = listener;
                return this;
            }

            public Builder EnablePendingPurchases()
            {
                return this;
            }

            public BillingClient Build()
            {
                // Build here never throws, while Play Billing's builder rejects a missing
                // purchases-updated listener or a missing EnablePendingPurchases call.
                return new BillingClient(listener);
            }
        }

        private readonly Action<BillingResult, IList<Purchase>> listener;

        private BillingClient(Action<BillingResult, IList<Purchase>> listener)
        {
            this.listener = listener;
        }

        public static Builder NewBuilder(Context context)
        {
            return new Builder(context);
        }

        public bool IsReady { get; private set; }

        /// <summary>
        /// Setup finishes synchronously, before StartConnection returns, and the disconnect
        /// callback is never invoked; Play Billing reports setup asynchronously.
        /// </summary>
        public void StartConnection(Action<BillingResult> onBillingSetupFinished, Action onBillingServiceDisconnected)
        {
            var result = PlayStore.Current.StartConnection();
            IsReady = result.ResponseCode == BillingResponseCode.Ok;
            onBillingSetupFinished(result);
        }

        public void EndConnection()
        {
            IsReady = false;
        }

        /// <summary>
        /// None of these calls check IsReady, so they answer even before StartConnection or after
        /// EndConnection, where Play Billing returns ServiceDisconnected.
        /// </summary>
        public Task<QueryPurchasesResult> QueryPurchasesAsync(QueryPurchasesParams queryPurchasesParams)
        {
            var purchases = PlayStore.Current.QueryPurchases(queryPurchasesParams.ProductType);
            return Task.FromResult(new QueryPurchasesResult(new BillingResult(BillingResponseCode.Ok), purchases));
        }

        public Task<QueryPurchaseHistoryResult> QueryPurchaseHistoryAsync(string skuType)
        {
            var records = PlayStore.Current.QueryPurchaseHistory(skuType);
            return Task.FromResult(new QueryPurchaseHistoryResult(new BillingResult(BillingResponseCode.Ok), records));
        }

        public Task<BillingResult> AcknowledgePurchaseAsync(AcknowledgePurchaseParams acknowledgePurchaseParams)
        {
            return Task.FromResult(PlayStore.Current.Acknowledge(acknowledgePurchaseParams.PurchaseToken));
        }

        public Task<ConsumeResult> ConsumeAsync(ConsumeParams consumeParams)
        {
            return Task.FromResult(new ConsumeResult(PlayStore.Current.Consume(consumeParams.PurchaseToken), consumeParams.PurchaseToken));
        }

        public Task<QueryProductDetailsResult> QueryProductDetailsAsync(QueryProductDetailsParams productDetailsParams)
        {
            var details = PlayStore.Current.QueryProductDetails(productDetailsParams.ProductList);
            return Task.FromResult(new QueryProductDetailsResult(new BillingResult(BillingResponseCode.Ok), details));
        }

        // The flow is shown (Ok); its outcome reaches the purchases-updated listener afterwards.
        public BillingResult LaunchBillingFlow(Activity activity, BillingFlowParams billingFlowParams)
        {
            var outcome = PlayStore.Current.Purchase(activity, billingFlowParams);
            var context = SynchronizationContext.Current;
            if (context != null)
            {
                context.Post(_ => listener?.Invoke(outcome.Result, outcome.Purchases), null);
            }
            else
            {
                Task.Run(() => listener?.Invoke(outcome.Result, outcome.Purchases));
            }
            return new BillingResult(BillingResponseCode.Ok);
        }
    }

    public class QueryPurchasesResult
    {
        public QueryPurchasesResult(BillingResult result, IList<Purchase> purchases)
        {
            Result = result;
            Purchases = purchases;
        }

        public BillingResult Result { get; }
        public IList<Purchase> Purchases { get; }
    }

    public class QueryPurchaseHistoryResult
    {
        public QueryPurchaseHistoryResult(BillingResult result, IList<PurchaseHistoryRecord> purchaseHistoryRecords)
        {
            Result = result;
            PurchaseHistoryRecords = purchaseHistoryRecords;
        }

        public BillingResult Result { get; }
        public IList<PurchaseHistoryRecord> PurchaseHistoryRecords { get; }
    }

    public class ConsumeResult
    {
        public ConsumeResult(BillingResult billingResult, string purchaseToken)
        {
            BillingResult = billingResult;
            PurchaseToken = purchaseToken;
        }

        public BillingResult BillingResult { get; }
        public string PurchaseToken { get; }
    }

    public class QueryProductDetailsResult
    {
        public QueryProductDetailsResult(BillingResult result, IList<ProductDetails> productDetails)
        {
            Result = result;
            ProductDetails = productDetails;
        }

        public BillingResult Result { get; }
        public IList<ProductDetails> ProductDetails { get; }
    }

    public class QueryPurchasesParams
    {
        public string ProductType { get; private set; }

        public static Builder NewBuilder() => new Builder();

        public class Builder
        {
            private readonly QueryPurchasesParams built = new QueryPurchasesParams();
            public Builder SetProductType(string productType) { built.ProductType = productType; return this; }
            /// <summary>
            /// Build accepts a missing product type, which Play Billing's builder rejects.
            /// </summary>
            public QueryPurchasesParams Build() => built;
        }
    }

    public class AcknowledgePurchaseParams
    {
        public string PurchaseToken { get; private set; }

        public static Builder NewBuilder() => new Builder();

        public class Builder
        {
            private readonly AcknowledgePurchaseParams built = new AcknowledgePurchaseParams();
            public Builder SetPurchaseToken(string purchaseToken) { built.PurchaseToken = purchaseToken; return this; }
            /// <summary>
            /// Build accepts a missing purchase token, which Play Billing's builder rejects; the
            /// same holds for ConsumeParams.
            /// </summary>
            public AcknowledgePurchaseParams Build() => built;
        }
    }

    public class ConsumeParams
    {
        public string PurchaseToken { get; private set; }

        public static Builder NewBuilder() => new Builder();

        public class Builder
        {
            private readonly ConsumeParams built = new ConsumeParams();
            public Builder SetPurchaseToken(string purchaseToken) { built.PurchaseToken = purchaseToken; return this; }
            public ConsumeParams Build() => built;
        }
    }

    public class QueryProductDetailsParams
    {
        public IList<Product> ProductList { get; private set; } = new List<Product>();

        public static Builder NewBuilder() => new Builder();

        public class Builder
        {
            private readonly QueryProductDetailsParams built = new QueryProductDetailsParams();
            public Builder SetProductList(IList<Product> productList) { built.ProductList = productList; return this; }
            public QueryProductDetailsParams Build() => built;
        }

        public class Product
        {
            public string ProductId { get; private set; }
            public string ProductType { get; private set; }

            public static Builder NewBuilder() => new Builder();

            public class Builder
            {
                private readonly Product built = new Product();
                public Builder SetProductId(string productId) { built.ProductId = productId; return this; }
                public Builder SetProductType(string productType) { built.ProductType = productType; return this; }

                // As in Play Billing, a product needs both its id and its type.
                public Product Build()
                {
                    if (built.ProductId == null || built.ProductType == null)
                    {
                        throw new ArgumentException("Product id and product type must be set");
                    }
                    return built;
                }
            }
        }
    }

    public class BillingFlowParams
    {
        public IList<ProductDetailsParams> ProductDetailsParamsList { get; private set; } = new List<ProductDetailsParams>();

        public static Builder NewBuilder() => new Builder();

        public class Builder
        {
            private readonly BillingFlowParams built = new BillingFlowParams();
            public Builder SetProductDetailsParamsList(IList<ProductDetailsParams> list) { built.ProductDetailsParamsList = list; return this; }
            /// <summary>
            /// Build accepts an empty or unset product list, which Play Billing's builder rejects.
            /// </summary>
            public BillingFlowParams Build() => built;
        }

        public class ProductDetailsParams
        {
            public ProductDetails ProductDetails { get; private set; }
            public string OfferToken { get; private set; }

            public static Builder NewBuilder() => new Builder();

            public class Builder
            {
                private readonly ProductDetailsParams built = new ProductDetailsParams();
                public Builder SetProductDetails(ProductDetails productDetails) { built.ProductDetails = productDetails; return this; }
                public Builder SetOfferToken(string offerToken) { built.OfferToken = offerToken; return this; }
                public ProductDetailsParams Build() => built;
            }
        }
    }
}
