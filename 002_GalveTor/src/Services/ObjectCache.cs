/*
 * Caches objects under a fixed set of keys declared at construction, each with its own
 * time-to-live. Setting an entry stamps its expiry as now plus its TTL, and flushing clears that
 * expiry so the entry reads as expired. A get succeeds only for a declared, unexpired, non-null
 * entry of the requested type. Set and flush quietly ignore keys that were not declared. Every
 * public operation takes the same lock, and failures inside them go to analytics instead of
 * reaching the caller.
 */
namespace GalveTor.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class ObjectCache
    {
        public string Name { get; set; }

        /// <summary>
        /// Filled once by the constructor; later calls change only the contents of existing
        /// entries, never the key set.
        /// </summary>
        private readonly Dictionary<string, CacheEntry> cacheableEntries;

        /// <summary>
        /// Serialises flush, set and get so that an entry's value and expiry are always read and
        /// written together.
        /// </summary>
        private readonly object locker = new object();

        public ObjectCache(string name, List<(string, TimeSpan)> entries)
        {
            Name = name;

            // Throws if the same key is declared twice, so no cache is created in that case.
            cacheableEntries = InitialiseEntries(entries);
        }

        /// <summary>
        /// Null, empty or undeclared keys are ignored. A flushed entry still holds its object until
        /// the next set, but it reads as expired and returns null.
        /// </summary>
        public void FlushEntry(string entryKey)
        {
            lock (locker)
            {
                try
                {
                    if (!String.IsNullOrEmpty(entryKey))
                    {
                        if (cacheableEntries.ContainsKey(entryKey))
                        {
                            Logger.LogInfo($"{Name}:{entryKey} cache flushed @ {DateTime.UtcNow.ToString("u")}");
                            cacheableEntries[entryKey].Flush();
                        }
                    }
                }
                catch (Exception e)
                {
                    AnalyticsManager.HandleException($"FlushEntry({entryKey})", this, e);
                }
            }

        }

        /// <summary>
        /// Null entries and undeclared keys are ignored, so null can never be cached. Each set
        /// restarts the TTL: with a 5-minute TTL, a value set at time t is readable until t plus 5
        /// minutes.
        /// </summary>
        public void SetEntry<T>(string entryKey, T entry)
        {
            lock (locker)
            {
                try
                {
                    if (!String.IsNullOrEmpty(entryKey) && entry != null)
                    {
                        if (cacheableEntries.ContainsKey(entryKey))
                        {
                            Logger.LogInfo($"{Name}:{entryKey} cache update @ {DateTime.UtcNow.ToString("u")}");
                            cacheableEntries[entryKey].Entry = entry;
                        }
                    }
                }
                catch (Exception e)
                {
                    AnalyticsManager.HandleException($"SetEntry({entryKey}, {entry.GetType().FullName})", this, e);
                }
            }

        }

        /// <summary>
        /// Returns true with the cast value only on a hit. Undeclared or empty keys return false at
        /// once, without the miss log. Expired, flushed or never-set entries fall through to the
        /// miss log and return false.
        /// </summary>
        public bool TryGetEntry<T>(string entryKey, out T entry)
        {
            lock (locker)
            {
                entry = default;

                try
                {
                    if (String.IsNullOrEmpty(entryKey))
                    {
                        return false; //shouldn't ever happen but we didn't get a GUID for this entry
                    }
                    else if (cacheableEntries.TryGetValue(entryKey, out var c))
                    {
                        if (c is CacheEntry && !c.Expired)
                        {
                            object e = c.Entry;

                            // The Entry getter checks expiry again and yields null if it has
                            // passed since the check above, which is then treated as a miss.
                            if (e != null)
                            {
                                if (e is T)
                                {
                                    var castEntry = (T)e;

                                    Logger.LogInfo($"{Name}:{entryKey} cache hit @ {DateTime.UtcNow.ToString("u")}");

                                    entry = castEntry;

                                    return true;
                                }
                                else
                                {
                                    // A stored value of another type throws here. The catch below
                                    // reports it, and the call ends as a logged miss returning
                                    // false.
                                    throw new InvalidCastException($"{entryKey}'s cached entry could not be cast from '{e.GetType().FullName}' to '{(typeof(T)).FullName}'");
                                }
                            }
                        }
                    }
                    else
                    {
                        return false; //dev error - skipping cached entry that isn't declared!
                    }
                }
                catch (Exception e)
                {
                    AnalyticsManager.HandleException($"GetCachedEntry({entryKey})", this, e);
                }

                Logger.LogInfo($"{Name}:{entryKey} cache miss @ {DateTime.UtcNow.ToString("u")}");
                return false;
            }
        }

        private static Dictionary<string, CacheEntry> InitialiseEntries(List<(string, TimeSpan)> entries)
        {
            var newCacheableEntries = new Dictionary<string, CacheEntry>();

            // Compares the count of distinct keys with the total count: for keys "a", "b", "a"
            // that is 2 against 3, so construction fails.
            if (entries.Select(x => x.Item1).Distinct().Count() != entries.Count())
            {
                throw new Exception("Duplicate Keys Registered");
            }

            foreach ((string entryKey, TimeSpan entryTtl) in entries)
            {
                newCacheableEntries.Add(entryKey, new CacheEntry(entryTtl));

            }
            return newCacheableEntries;
        }


        public class CacheEntry
        {
            public TimeSpan TimeToLive { get; private set; }

            /// <summary>
            /// An entry counts as expired when it has no expiry, which covers never set and
            /// flushed, or when the current UTC time has reached its expiry. A zero TTL therefore
            /// expires at once.
            /// </summary>
            public bool Expired
            {
                get
                {
                    if (expiration != null)
                    {
                        if (expiration.HasValue)
                        {
                            return (DateTime.UtcNow >= expiration);
                        }
                        return false;
                    }
                    return true;
                }
            }

            public object Entry
            {
                get
                {
                    // Hides an expired value behind null, so readers never see stale data even
                    // though cachedEntry still holds it.
                    return Expired ? null : cachedEntry;
                }
                set
                {
                    cachedEntry = value;
                    // Stamped in UTC to match the comparison in Expired.
                    expiration = DateTime.UtcNow + TimeToLive;
                }
            }

            private object cachedEntry { get; set; }

            private DateTime? expiration { get; set; }

            public CacheEntry(TimeSpan timeToLive)
            {
                TimeToLive = timeToLive;
            }

            public void Flush()
            {
                // Clearing the expiry makes Expired true until the next Entry set stamps a new
                // one.
                expiration = null;
            }
        }
    }
}
