/*
 * Wraps the EPiServer CacheManager in a read-through cache. Get returns a stored object of the
 * requested type, or runs the supplied callback and stores a non-null result with an empty
 * eviction policy. When insertNull is set, a null result is recorded as a string marker, so later
 * reads return null without calling back.
 */
using EPiServer;
using EPiServer.Framework.Cache;
using System;

namespace Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Business
{
    public static class CacheHandler
    {
        public static object GetValue(string cacheId)
        {
            return CacheManager.Get(cacheId);
        }

        public static T Get<T>(string cacheId, System.Func<T> getItemCallback, bool insertNull = false, bool forceRefreshCache = false) where T : class
        {
            if (forceRefreshCache)
            {
                DeleteForKey(cacheId);
                return ProcessCache(cacheId, getItemCallback, insertNull);
            }

            var cachedValue = CacheManager.Get(cacheId);
            // This is the marker that ProcessCache writes when insertNull is set. Matching it
            // returns null without invoking the callback.
            if ("nullData".Equals(cachedValue))
            {
                return null;
            }

            // A miss and an entry of another type both fall through to the callback, whose result
            // then overwrites the key.
            var cachedVersion = cachedValue as T;
            if (cachedVersion == null)
            {
                
                return ProcessCache(cacheId, getItemCallback, insertNull);
            
            }

            return cachedVersion;
        }

        private static T ProcessCache<T>(string cacheId, Func<T> getItemCallback, bool insertNull) where T : class
        {
            var item = getItemCallback();
            if (item != null)
            {
                CacheManager.Insert(cacheId, item, CacheEvictionPolicy.Empty);
            }
            else if (insertNull)
            {
                CacheManager.Insert(cacheId, "nullData", CacheEvictionPolicy.Empty);
            }

            return item;
        }

        public static void DeleteForKey(string cacheKey)
        {
            if (CacheManager.Get(cacheKey) != null)
            {
                CacheManager.Remove(cacheKey);
            }
        }
    }
}
