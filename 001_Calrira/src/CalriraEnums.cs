/*
 * Status and type values that the billing client and the app pass to each other. Members with no
 * explicit value are numbered from 0 in order of declaration, so inserting a member shifts the
 * number of every later one, and with it any number already stored. Each alias below takes the
 * number of the member it names.
 */
namespace Calrira
{
    public enum ICalriraError
    {
        Error,
        NoAppIdSpecified,
        MustBeImplemented,
        NoProductsRegistered,
        InvalidProduct,
        RegisteredProductMismatch,
        ServiceUnavailable,
        BillingUnavailable,
        DeveloperError,
        UserCancelled,
        ItemUnavailable,
        AlreadyOwned,
        NotOwned
    }

    public enum PurchaseStatus
    {
        Purchasing,
        Purchased,
        Completed,
        Deferred,
        Pending,
        Consumed,
        Cancelled,
        Failed,
        Error,
        NetworkError,
        PurchaseAlreadyExists,
        /// <summary>
        /// PurchaseDeferred, PurchaseCancelled and PurchaseFailed carry the numbers 3, 6 and 7, the
        /// same as Deferred, Cancelled and Failed, so comparisons treat each pair as equal. A
        /// switch statement cannot have case labels for both names of a pair, because those labels
        /// would be duplicates.
        /// </summary>
        PurchaseDeferred = Deferred,
        PurchaseCancelled = Cancelled,
        PurchaseFailed = Failed
    }

    public enum ProductType
    {
        Consumable,
        NonConsumable,
        AutoRenewSubscription,
        NonRenewSubscription,
        /// <summary>
        /// Auto has the same number as AutoRenewSubscription, which is 2, so code can test either
        /// name.
        /// </summary>
        Auto = AutoRenewSubscription
    }

    public enum PurchaseState
    {
        Purchased,
        Pending,
        Refunded,
        Expired,
        Cancelled
    }

    public enum Store
    {
        GooglePlayStore
    }

    public enum SubState
    {
        Live
    }

    public enum SubscriptionPeriodUnit
    {
        Day,
        Week,
        Month,
        Year
    }

    public enum Environment
    {
        Production,
        Sandbox
    }
}
