/*
 * Keeps one record of string cache keys in the Episerver Dynamic Data Store. Every method works on
 * the first stored record, which GetCacheKeysDdds returns. Save either merges this instance's keys
 * into that record, clears the record, or skips the write when nothing is new. It adds a new
 * record only when none exists. RemoveKeyCacheProject drops the keys tied to a project id and
 * writes the result back over the stored record.
 */
using EPiServer.Data;
using EPiServer.Data.Dynamic;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Business.DynamicDataStore
{
    public class CacheKeyDds : IDynamicData
    {
        public Identity Id { get; set; }
        public List<string> KeysCache { get; set; }

        public CacheKeyDds(string newKey)
        {
            // Each instance gets a fresh Guid, but Save and RemoveKeyCacheProject write under the
            // stored record's Id whenever a record exists.
            this.Id = Identity.NewIdentity(Guid.NewGuid());
            this.KeysCache = new List<string>();
            this.KeysCache.Add(newKey);
        }
        public CacheKeyDds()
        {
            this.Id = Identity.NewIdentity(Guid.NewGuid());
            this.KeysCache = new List<string>();
        }

        public void Save(bool? initializeList = false)
        {
            var store = DynamicDataStoreFactory.Instance.CreateStore(typeof(CacheKeyDds));
            var item = GetCacheKeysDdds();
            var conditionSave = true;
            if (item != null)
            {
                // Clearing is only possible when a record exists; with no stored record, this
                // instance is added with whatever keys it holds.
                if (initializeList.HasValue && initializeList.Value)
                {
                    this.KeysCache = new List<string>();
                }
                else if (ContainsAllItems(item.KeysCache, this.KeysCache))
                {
                    // Skips the write when the stored list already covers every key here; e.g.
                    // stored [a,b] and this [b] writes nothing.
                    conditionSave = false;
                }
                else
                {
                    // Union keeps this list's order and then appends the stored keys it lacks;
                    // e.g. this [b,c] and stored [a,b] give [b,c,a].
                    this.KeysCache = this.KeysCache.Union(item.KeysCache).Distinct().ToList();
                }

                if (conditionSave)
                {
                    // Saving with the stored Id replaces that record rather than adding a second
                    // one.
                    store.Save(this, item.Id);
                }
            }
            else
            {
                store.Save(this);
            }
        }

        public void RemoveKeyCacheProject(long projectId)
        {
            var store = DynamicDataStoreFactory.Instance.CreateStore(typeof(CacheKeyDds));

            // This is a substring match on the decimal id text, so any key containing those digits
            // anywhere is dropped.
            this.KeysCache = this.KeysCache.Where(item => !item.Contains(projectId.ToString())).ToList();

            // When nothing is stored yet, the filtered list stays only on this instance.
            var itemStore = GetCacheKeysDdds();
            if (itemStore != null)
            {
                //save new configuration
                store.Save(this, itemStore.Id);
            }
        }

        private bool ContainsAllItems(List<string> a, List<string> b)
        {
            // Returns true when b is empty; Except compares as sets, so duplicates in b don't
            // matter.
            return !b.Except(a).Any();
        }


        public static CacheKeyDds GetCacheKeysDdds()
        {
            var store = DynamicDataStoreFactory.Instance.CreateStore(typeof(CacheKeyDds));
            var list = store.Items<CacheKeyDds>();

            // Returns null on an empty store; any records beyond the first are ignored.
            return list.FirstOrDefault();
        }
    }
}
