/*
 * Keeps an in-memory list of decoded purchases in step with a persistent store of purchase token
 * strings. The constructor loads every stored token through the converter. After that, each public
 * mutator locks the list, writes the change to the store and then either applies it to the list or
 * rebuilds the list from the store. Purchases are matched by PlatformPurchaseId, which the
 * converter fills in while decoding; duplicate cleanup compares CalriraId instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calrira.Common;

namespace Calrira
{
    public class PurchaseCacheManager : IPurchaseCache
    {
        /// <summary>
        /// Decoded view of the store. Tokens that fail to decode are left out here but stay in the
        /// store, because DecodeCalriraPurchases drops null results.
        /// </summary>
        private List<CalriraPurchase> cachedPurchases;
        private IPurchasesStore purchasesStore;
        private IPurchaseConverter purchaseConverter;
        private readonly ILogger logger;

        public PurchaseCacheManager(IPurchasesStore purchasesStore, IPurchaseConverter purchaseConverter, ILogger logger)
        {
            this.purchasesStore = purchasesStore;
            this.purchaseConverter = purchaseConverter;
            this.logger = logger;
            
            InitialiseCache();
        }

        private void DumpPurchases()
        {
            logger?.LogInformation($"Current Purchases ({cachedPurchases.Count()}):\n{string.Join("\n\n", cachedPurchases.Select(x => x.ToDebugMessage()))}\n");
        }

        /// <summary>
        /// Replaces the whole list with a fresh decode of every stored token. The constructor,
        /// ReplaceAllPurchases and duplicate cleanup all rely on this to resync the list after the
        /// store changes.
        /// </summary>
        private void InitialiseCache()
        {
            var tokens = purchasesStore.GetAllPurchases();
            cachedPurchases = purchaseConverter.DecodeCalriraPurchases(tokens);
            DumpPurchases();
        }

        /// <summary>
        /// Returns a new list, so callers can iterate or change it without holding the lock. A null
        /// predicate returns every cached purchase.
        /// </summary>
        public List<CalriraPurchase> Purchases(Func<CalriraPurchase,bool> filterPredicate = null)
        {
            List<CalriraPurchase> purchases;
            lock(cachedPurchases)
            {
                purchases = new List<CalriraPurchase>(cachedPurchases.Where(x => filterPredicate == null || filterPredicate(x)));
            }
            return purchases;
        }

        /// <summary>
        /// Decodes the incoming token only to learn its PlatformPurchaseId. The store then removes
        /// the cached match's own token, which can differ from the token passed in.
        /// </summary>
        public void RemovePurchase(string purchaseToken)
        {
            var purchaseToRemove = purchaseConverter.DecodeCalriraPurchase(purchaseToken);
            
            lock (cachedPurchases)
            {
                // Both ids must be non-null and equal, so a purchase whose PlatformPurchaseId is
                // null never matches anything.
                CalriraPurchase match = cachedPurchases.Where(x => x.PlatformPurchaseId != null && purchaseToRemove.PlatformPurchaseId != null && x.PlatformPurchaseId == purchaseToRemove.PlatformPurchaseId).FirstOrDefault();
                purchasesStore.RemovePurchase(match.PurchaseToken);
                cachedPurchases.Remove(match);
                DumpPurchases();
            }
        }

        /// <summary>
        /// Overwrites the stored token set first and then rebuilds the list from it, so the list
        /// reflects exactly what the store now holds.
        /// </summary>
        public void ReplaceAllPurchases(IList<string> purchaseTokens)
        {
            // Note: no need to return any newly signed tokens here like AddOrReplace
            // because Verify/Restore with backend service already handles the overriding
            // of all purchase tokens client-side with new signed tokens.
            
            lock(cachedPurchases)
            {
                purchasesStore.SetAllPurchases(purchaseTokens);
                InitialiseCache();
            }
        }

        /// <summary>
        /// Adds the token when no cached purchase shares its PlatformPurchaseId, and otherwise
        /// swaps it in. For example, if the cache holds P1 with id "X" and the new token decodes to
        /// id "X", P1 is removed, the new purchase is added, and the store replaces P1's token.
        /// </summary>
        public void AddOrReplace(string newPurchaseToken)
        {
            var newDecoded = purchaseConverter.DecodeCalriraPurchase(newPurchaseToken);

            // We want to match on PlatformPurchaseId but the newPurchase may not
            // have a store-specific token (PurchaseToken) and we only add platform-
            // specific info AFTER the generic lookup when decode at the top of this method.
            // Therefore we need to get the full purchases from the Calrira server to 
            // extract the platformPurchaseId from. We can't just get the new purchases alone
            // from the BCS Server because subs might have been restored, too.
            lock (cachedPurchases)
            {
                CalriraPurchase matchPurchase = cachedPurchases.Where(x => x.PlatformPurchaseId != null && newDecoded.PlatformPurchaseId != null && x.PlatformPurchaseId == newDecoded.PlatformPurchaseId).FirstOrDefault();
                if (matchPurchase == null)
                {
                    cachedPurchases.Add(newDecoded);
                    purchasesStore.AddPurchase(newPurchaseToken);
                }
                else
                {
                    cachedPurchases.Remove(matchPurchase);
                    cachedPurchases.Add(newDecoded);
                    // The old key is the cached purchase's token, because the new token's text
                    // differs from it even though both refer to the same platform purchase.
                    purchasesStore.ReplacePurchase(matchPurchase.PurchaseToken, newPurchaseToken);
                }

                DumpPurchases();
            }
        }

        /// <summary>
        /// Identical tokens return at once, skipping two decodes and a store write. Otherwise the
        /// purchase whose PlatformPurchaseId matches the old token is swapped for the new decoded
        /// purchase, in both the store and the list.
        /// </summary>
        public void ReplacePurchase(string oldPurchaseToken, string newPurchaseToken)
        {
            if(oldPurchaseToken == newPurchaseToken)
            {

                return;
            }

            var oldDecoded = purchaseConverter.DecodeCalriraPurchase(oldPurchaseToken);
            var newDecoded = purchaseConverter.DecodeCalriraPurchase(newPurchaseToken);

            lock (cachedPurchases)
            {
                CalriraPurchase matchPurchase = cachedPurchases.Where(x => x.PlatformPurchaseId != null && oldDecoded.PlatformPurchaseId != null && x.PlatformPurchaseId == oldDecoded.PlatformPurchaseId).FirstOrDefault();
                purchasesStore.ReplacePurchase(matchPurchase.PurchaseToken, newDecoded.PurchaseToken);
                cachedPurchases.Remove(matchPurchase);
                cachedPurchases.Add(newDecoded);
                DumpPurchases();
            }
        }

        /// <summary>
        /// Looks up the cached purchase with the same PlatformPurchaseId as the one given, and
        /// returns that cached instance, or null when nothing matches or either id is null.
        /// </summary>
        public CalriraPurchase RefetchCalriraPurchase(CalriraPurchase untrustedPurchase)
        {
            CalriraPurchase cachedValuePurchase = null;
            lock (cachedPurchases)
            {
                cachedValuePurchase = cachedPurchases.Where(x => x.PlatformPurchaseId != null && untrustedPurchase.PlatformPurchaseId != null && x.PlatformPurchaseId == untrustedPurchase.PlatformPurchaseId).FirstOrDefault();
            }

            return cachedValuePurchase;
        }

        /// <summary>
        /// Acts only when duplicates exist. It rewrites the store with one token per CalriraId,
        /// then reloads the list from the store.
        /// </summary>
        public void CheckAndRemoveDuplicates_BugFix()
        {
            lock (cachedPurchases)
            {
                if (HasDuplicatePurchases())
                {
                    RemoveDuplicatePurchases();
                    InitialiseCache();
                }
            }
        }
        
        /// <summary>
        /// Duplicates are judged by CalriraId. For example, ids A, A, B give 2 distinct values
        /// against 3 entries, so the result is true.
        /// </summary>
        private bool HasDuplicatePurchases()
        {
            var distinctPurchaseTokenCount = cachedPurchases.Select(p => p.CalriraId).Distinct().Count();
            return distinctPurchaseTokenCount < cachedPurchases.Count;
        }

        /// <summary>
        /// Keeps the first purchase in list order for each CalriraId. With A, A, B the logged count
        /// is 3 − 2 = 1, and the store keeps the tokens of the first A and of B.
        /// </summary>
        private void RemoveDuplicatePurchases()
        {
            var count = cachedPurchases.Count - cachedPurchases.Select(p => p.CalriraId).Distinct().Count();
            logger?.LogInformation($"Removing {count} duplicate purchase(s).");
            var validPurchaseTokens = cachedPurchases
                .GroupBy(p => p.CalriraId)
                .Select(g => g.First())
                .Select(p => p.PurchaseToken)
                .ToList();
            purchasesStore.SetAllPurchases(validPurchaseTokens);
        }
    }
}
