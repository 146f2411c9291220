/*
 * Persists a list of purchase strings as one JSON array under a single key-value store key,
 * rewriting the whole array on every change. Each public method takes a lock shared by all
 * instances, then reads, edits and writes through the NoLock helpers. This keeps read-modify-write
 * sequences in one process from interleaving.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Calrira.Common
{
    public sealed class PurchasesStore : IPurchasesStore
    {
        readonly IKeyValStore keyValStore;
        readonly ILogger logger;
        protected readonly string keyId = "jwt_purchases";

        /// <summary>
        /// Static, so stores built over different key-value stores still serialize against each
        /// other.
        /// </summary>
        static readonly object locker = new object();
        public PurchasesStore(IKeyValStore keyValStore,ILogger logger)
        {
            this.keyValStore = keyValStore;
            this.logger = logger;
        }

        public void SetAllPurchases(IList<string> purchases)
        {
            lock (locker)
            {
                SetPurchasesNoLock(purchases);
            }
        }

        // Thread-safe method of getting the Purchases
        public IList<string> GetAllPurchases()
        {
            lock (locker)
            {
                var purchases = GetPurchasesNoLock();
                return purchases;
            }
        }

        /// <summary>
        /// A missing key is treated as empty: an empty list is written back and returned, so later
        /// reads find the key. Callers must already hold locker.
        /// </summary>
        private IList<string> GetPurchasesNoLock()
        {
            if (keyValStore.TryGetValue(keyId, out string purchasesJson))
            {
                var preferences = JsonConvert.DeserializeObject<IList<string>>(purchasesJson);
                return preferences;
            }

            logger?.LogInformation("No purchase list, creating an empty list");

            var purchaseTokensNew = new List<string>();
            SetPurchasesNoLock(purchaseTokensNew);
            return purchaseTokensNew;
        }

        private void SetPurchasesNoLock(IList<string> purchases)
        {
            var purchasesJson = JsonConvert.SerializeObject(purchases);
            keyValStore.Set(keyId, purchasesJson);
        }

        /// <summary>
        /// No duplicate check is made, so adding a string already present stores it twice.
        /// </summary>
        public void AddPurchase(string purchase)
        {
            lock (locker)
            {
                var purchases = GetPurchasesNoLock();
                purchases.Add(purchase);
                SetPurchasesNoLock(purchases);
            }
        }

        /// <summary>
        /// Removes only the first equal entry; an absent string leaves the list unchanged but still
        /// rewrites it.
        /// </summary>
        public void RemovePurchase(string purchase)
        {
            lock (locker)
            {
                var purchases = GetPurchasesNoLock();
                purchases.Remove(purchase);
                SetPurchasesNoLock(purchases);
            }
        }

        /// <summary>
        /// Calls the locking public methods while holding locker, which does not block because
        /// Monitor locks are reentrant on one thread. If oldPurchase is absent, newPurchase is
        /// still appended.
        /// </summary>
        public void ReplacePurchase(string oldPurchase, string newPurchase)
        {
            lock (locker)
            {
                var purchases = GetAllPurchases();
                purchases.Remove(oldPurchase);
                purchases.Add(newPurchase);
                SetAllPurchases(purchases);
            }
        }
    }
}
