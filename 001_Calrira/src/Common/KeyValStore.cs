/*
 * Persists string-keyed values in one JSON file inside the given application directory, reading
 * and rewriting the whole file on every call. The Set overloads accept bool, int or string values
 * and store each as text, and Get converts that text back to the requested type. Public calls hold
 * a per-instance lock around each read-modify-write, and the NoLock helpers rely on that lock. An
 * unreadable file counts as empty and is overwritten on the next write.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace Calrira.Common
{
    public sealed class KeyValStore : IKeyValStore
    {
        private readonly string filepath;
        private readonly ILogger logger;
        /// <summary>
        /// Serialises read-modify-write cycles within this instance only; another instance or
        /// process using the same file is not covered.
        /// </summary>
        private readonly object locker = new object();

        public KeyValStore(string appDir, string appId, ILogger logger)
        {
            var filename = "key_val_store.json";
            this.filepath = Path.Combine(appDir, filename);
            this.logger = logger;
        }

        public void Set(string key, bool val) { Set<bool>(key, val); }
        public void Set(string key, int val) { Set<int>(key, val); }
        public void Set(string key, string val) { Set<string>(key, val); }

        /// <summary>
        /// Stores val.ToString(), so bool true is saved as "True" and int 42 as "42"; Get later
        /// parses these strings back.
        /// </summary>
        private void Set<T>(string key, T val)
        {
            if (key == null) throw new Exception("Key Is Null");
            if (val == null) throw new Exception("Val Is Null");
            lock (this.locker)
            {
                var state = GetStateNoLock();
                if (state.TryGetValue(key, out _))
                {
                    state[key] = val.ToString();
                }
                else
                {
                    state.Add(key, val.ToString());
                }
                SetStateNoLock(state);
            }
        }

        /// <summary>
        /// Turns every failure from Get (null key, missing key, failed conversion) into false with
        /// default(T), e.g. reading an int from a key holding "abc" gives false and 0.
        /// </summary>
        public bool TryGetValue<T>(string key, out T val)
        {
            try
            {
                val = Get<T>(key);
                return true;
            }
            catch (Exception)
            {
                // No big deal!
            }
            val = default(T);
            return false;
        }

        public T Get<T>(string key)
        {
            if (key == null) throw new Exception("Key Is Null");
            lock (this.locker)
            {
                var state = GetStateNoLock();
                if (state.TryGetValue(key, out string json))
                {
                    // Parses the stored text, so "True" becomes true and "42" becomes 42; a failed
                    // conversion throws to the caller.
                    var obj = (T)Convert.ChangeType(json, typeof(T));
                    return obj;
                }
            }
            throw new Exception("Not Found");
        }

        public void RemoveItem(string key)
        {
            if (key == null) throw new Exception("Key Is Null");
            lock (this.locker)
            {
                var state = GetStateNoLock();
                // Rewrites the file only when the key exists, so removing an absent key leaves the
                // file as it is.
                if (state.ContainsKey(key))
                {
                    state.Remove(key);
                    SetStateNoLock(state);
                }
            }
            return;
        }

        /// <summary>
        /// A null state leaves no file behind, which GetStateNoLock then reads as an empty store.
        /// </summary>
        private void SetStateNoLock(IDictionary<string, string> state)
        {
            File.Delete(this.filepath);
            if (state != null)
            {
                var json = Newtonsoft.Json.JsonConvert.SerializeObject(state);
                File.WriteAllText(this.filepath, json);
            }
        }

        /// <summary>
        /// A missing, empty or unparsable file yields a new empty dictionary, so the next Set
        /// replaces the bad contents.
        /// </summary>
        private IDictionary<string, string> GetStateNoLock()
        {
            try
            {
                if (File.Exists(this.filepath))
                {
                    var json = File.ReadAllText(this.filepath);
                    if (!string.IsNullOrEmpty(json))
                    {
                        var dictionary = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
                        return dictionary;
                    }
                }
            }
            catch (Exception e)
            {
                this.logger?.LogInformation("Failed to interpret file - just leave it to be overwritten with some good data. " + $"error:{e.Message}");
            }
            return new Dictionary<string, string>();
        }

        /// <summary>
        /// Empties the store by deleting the file, since later reads find no file and start empty;
        /// a failed delete is only logged.
        /// </summary>
        public void ClearAllItems()
        {
            try
            {
                File.Delete(this.filepath);
            }
            catch (Exception e)
            {
                this.logger?.LogInformation($"Failed to delete file. error:{e.Message}");
            }
        }
    }
}
