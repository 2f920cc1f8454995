// Stand-in for the content platform's API: an in-process object cache.
using System.Collections.Concurrent;

namespace EPiServer
{
    public static class CacheManager
    {
        private static readonly ConcurrentDictionary<string, object> _items = new ConcurrentDictionary<string, object>();

        public static object Get(string key)
        {
            object value;
            return _items.TryGetValue(key, out value) ? value : null;
        }

        public static void Insert(string key, object value, Framework.Cache.CacheEvictionPolicy evictionPolicy)
        {
            // Ignores the eviction policy, unlike the platform's cache, so entries stay until
            // Remove.
            _items[key] = value;
        }

        public static void Remove(string key)
        {
            object value;
            _items.TryRemove(key, out value);
        }
    }
}

namespace EPiServer.Framework.Cache
{
    public class CacheEvictionPolicy
    {
        public static readonly CacheEvictionPolicy Empty = new CacheEvictionPolicy();
    }
}
