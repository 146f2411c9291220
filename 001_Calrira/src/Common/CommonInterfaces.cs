using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Calrira.Common
{
    // Calrira's own logging port (LoggerAdaptor fills it).
    public interface ILogger
    {
        void LogDebug(string logMessage, Exception exception = null, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0);
        void LogInformation(string logMessage, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0);
        void LogError(string logMessage, Exception exception = null, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0);
    }

    // HTTP port of the purchase server client (HttpClientImplementation fills it).
    public interface IHttpClient
    {
        HttpRequestHeaders DefaultRequestHeaders { get; }
        TimeSpan Timeout { get; set; }
        Task<HttpResponseMessage> SendAsync(HttpRequestMessage request);
    }

    // Persistent key/value store (KeyValStore fills it).
    public interface IKeyValStore
    {
        void Set(string key, bool val);
        void Set(string key, int val);
        void Set(string key, string val);
        bool TryGetValue<T>(string key, out T val);
        T Get<T>(string key);
        void RemoveItem(string key);
        void ClearAllItems();
    }

    // The stored list of purchase tokens (PurchasesStore fills it).
    public interface IPurchasesStore
    {
        void SetAllPurchases(IList<string> purchases);
        IList<string> GetAllPurchases();
        void AddPurchase(string purchase);
        void RemovePurchase(string purchase);
        void ReplacePurchase(string oldPurchase, string newPurchase);
    }

    // Purchase token <-> CalriraPurchase (PurchaseConverter fills it).
    public interface IPurchaseConverter
    {
        List<CalriraPurchase> DecodeCalriraPurchases(IList<string> purchaseTokens);
        CalriraPurchase DecodeCalriraPurchase(string jwt);
        string GenerateUnsignedPurchaseToken(string packageName, CalriraPurchase purchase);
        bool IsUnsignedPurchaseToken(string purchaseToken);
    }

    // In-memory cache over the purchases store (PurchaseCacheManager fills it).
    public interface IPurchaseCache
    {
        List<CalriraPurchase> Purchases(Func<CalriraPurchase, bool> filterPredicate = null);
        void RemovePurchase(string purchaseToken);
        void ReplaceAllPurchases(IList<string> purchaseTokens);
        void AddOrReplace(string newPurchaseToken);
        void ReplacePurchase(string oldPurchaseToken, string newPurchaseToken);
        CalriraPurchase RefetchCalriraPurchase(CalriraPurchase untrustedPurchase);
        void CheckAndRemoveDuplicates_BugFix();
    }

    // The store's own id of a purchase (Droid PlatformPurchaseConverter fills it).
    public interface IPlatformPurchaseConverter
    {
        string GetPlatformPurchaseId(CalriraPurchase calriraPurchase);
    }
}
