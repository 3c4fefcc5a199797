/*
 * Implements IMemoryCache with a parameterless constructor, and every member, Dispose included,
 * throws NotImplementedException when called.
 */
using Microsoft.Extensions.Caching.Memory;
using System;

namespace RalteLix.Services
{
    public class TellatixMemoryCache : IMemoryCache
    {
        public TellatixMemoryCache()
        {
        }

        public ICacheEntry CreateEntry(object key)
        {
            throw new NotImplementedException();
        }

        public void Dispose()
        {
            throw new NotImplementedException();
        }

        public void Remove(object key)
        {
            throw new NotImplementedException();
        }

        public bool TryGetValue(object key, out object value)
        {
            throw new NotImplementedException();
        }
    }
}
