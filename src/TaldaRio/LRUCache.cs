/*
 * A string-keyed cache that evicts its least recently accessed entries once a limit is passed.
 * Depending on the marker type the cache is built with, the limit counts either entries or the
 * sizes their items report. Adding or removing an entry triggers eviction, and reading an entry
 * refreshes its access time using Unity's real time since startup.
 */
using System.Collections.Generic;
using TaldaRio.Helpers.CrossPlatform;
using UnityEngine;

namespace TaldaRio
{
    public abstract class LRUChachFeatureFlag { }

    public class SizeConstraint : LRUChachFeatureFlag, ISizeConstraint { }
    public class CountConstraint : LRUChachFeatureFlag, ICountConstraint { }

    public class LRUCacheBySize<T> : LRUCache<T, SizeConstraint> where T : ISizeble
    {
        public LRUCacheBySize(int maxCacheSize) : base(maxCacheSize) { }
    }

    public class LRUCacheByCount<T> : LRUCache<T, CountConstraint> where T : ISizeble
    {
        public LRUCacheByCount(int maxCacheSize) : base(maxCacheSize) { }
    }

    public class LRUCache<T, TFeature> where T : ISizeble where TFeature : LRUChachFeatureFlag
    {
        private readonly Dictionary<string, LRUCacheItem<T>> cache = new Dictionary<string, LRUCacheItem<T>>();

        public LRUCache(int maxCacheSize)
        {
            this.MaxCacheSize = maxCacheSize;
            // Fixed once here from the marker type: a marker implementing ISizeConstraint makes
            // the limit a total of GetSize values, and any other marker makes it an entry count.
            UsesSize = GovernedBySize();
        }

        public bool UsesSize { get; private set; }

        public int MaxCacheSize { get; private set; }

        private void CleanupCache()
        {
            // Each pass rescans all entries to find the oldest access time and to total the usage,
            // then evicts that oldest entry. In size mode the total must be strictly below
            // MaxCacheSize, but in count mode it may equal it. With a size limit of 100, items of
            // 60 and 40 total 100, so the older one goes.
            while (cache.Count > 0)
            {
                var time = 0f;
                string lruKey = null;
                var cacheByteUsage = 0L;
                foreach (var item in cache)
                {
                    if (StringUtils.IsNotValid(lruKey) || item.Value.LastAccessTime < time)
                    {
                        time = item.Value.LastAccessTime;
                        lruKey = item.Key;
                    }

                    cacheByteUsage += UsesSize ? item.Value.Item.GetSize() : 1;
                }
                if (lruKey == null || (UsesSize ? cacheByteUsage < MaxCacheSize : cacheByteUsage <= MaxCacheSize)) break;
                cache.Remove(lruKey);
            }
        }

        public void AddToCache(string key, T item)
        {
            // Adding under an existing key replaces that entry and resets its access time. The new
            // entry is normally the newest, so eviction removes older entries first.
            cache[key] = new LRUCacheItem<T>(item, Time.realtimeSinceStartup);
            CleanupCache();
        }

        public void RemoveFromCache(string key)
        {
            if (cache.Remove(key))
            {
                CleanupCache();
            }
        }

        public bool GetFromCache(string key, out T item)
        {
            LRUCacheItem<T> cacheItem;
            if (cache.TryGetValue(key, out cacheItem))
            {
                item = cacheItem.Item;
                // LRUCacheItem is a class, so updating the time here changes the stored entry
                // without writing it back to the dictionary.
                cacheItem.LastAccessTime = Time.realtimeSinceStartup;
                return true;
            }
            item = default(T);
            return false;
        }

        public void Clear()
        {
            cache.Clear();
        }

        bool GovernedBySize()
        {
            return typeof(ISizeConstraint).IsAssignableFromX(typeof(TFeature));
        }

        bool GovernedByCount()
        {
            return typeof(ICountConstraint).IsAssignableFromX(typeof(TFeature));
        }

        private class LRUCacheItem<TItem> where TItem : ISizeble
        {
            public readonly TItem Item;
            public float LastAccessTime;

            public LRUCacheItem(TItem item, float lastAccessTime)
            {
                this.Item = item;
                this.LastAccessTime = lastAccessTime;
            }
        }
    }
}
