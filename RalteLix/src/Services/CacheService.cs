/*
 * Holds objects in a thread-safe dictionary keyed by string, each stamped with its own UTC expiry;
 * callers ask IsExpired before deciding whether to trust what Get returns.
 */
using RalteLix.Common.Communication;
using System;
using System.Collections.Concurrent;

namespace RalteLix.Services
{
    /// <summary>
    /// Keeps API results in memory with their own expiry, for use when offline.
    /// </summary>
    public class CacheService : ICacheService
    {
        private readonly ConcurrentDictionary<string, (object Data, DateTime ExpiresUtc)> entries = new ConcurrentDictionary<string, (object, DateTime)>();

        public bool IsExpired(string key)
        {
            // A missing key counts as expired, and so does an entry whose expiry equals the
            // current time.
            return !entries.TryGetValue(key, out var entry) || entry.ExpiresUtc <= DateTime.UtcNow;
        }

        public void Add(string key, object data, TimeSpan expireIn)
        {
            // Replaces any entry under the key. Added at time T with expireIn of 10 minutes, the
            // entry is expired from T plus 10 minutes.
            entries[key] = (data, DateTime.UtcNow.Add(expireIn));
        }

        public T Get<T>(string key)
        {
            // Does not check expiry, so a stale entry is still returned; a missing key gives
            // default(T).
            return entries.TryGetValue(key, out var entry) ? (T)entry.Data : default(T);
        }

        public void EmptyAll()
        {
            entries.Clear();
        }
    }
}
