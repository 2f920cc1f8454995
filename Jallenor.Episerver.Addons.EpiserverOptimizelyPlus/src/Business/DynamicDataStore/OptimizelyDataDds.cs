/*
 * Stores one record of per-project Optimizely data together with a Loading/Finished state.
 * Construction gives a fresh Id, an empty project list and the Loading state. Save overwrites the
 * first stored record, or adds one when the store is empty. The scheduled job reads this record
 * before a run, and on failure it writes the earlier project list back through Save.
 */
using EPiServer.Data;
using EPiServer.Data.Dynamic;
using Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Models.Optimizely;
using System.Collections.Generic;
using System.Linq;

namespace Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Business.DynamicDataStore
{
    [EPiServerDataStore(AutomaticallyRemapStore = true)]
    public class OptimizelyDataDds : IDynamicData
    {
        public Identity Id { get; set; }
        public IList<OptimizelyProjectHelper> ProjectData { get; set; }
        public OptimizelyDataStateAction OptimizelyDataStateActionEnum { get; set; }
        public OptimizelyDataDds()
        {
            Initialize();
        }
        /// <summary>
        /// Public, so callers can reset an instance to an empty list and the Loading state.
        /// </summary>
        public void Initialize()
        {
            this.Id = Identity.NewIdentity(System.Guid.NewGuid());
            this.ProjectData = new List<OptimizelyProjectHelper>();
            this.OptimizelyDataStateActionEnum = OptimizelyDataStateAction.Loading;
        }

        public void Save(bool? initializeList = false)
        {
            var store = DynamicDataStoreFactory.Instance.CreateStore(typeof(OptimizelyDataDds));
            var existItem = GetOptimizelyDataDds();
            if (existItem != null)
            {
                // Replacing the stored record by its Id keeps a single record in the store.
                store.Save(this, existItem.Id);
            }
            else
            {
                store.Save(this);
            }
        }

        public static OptimizelyDataDds GetOptimizelyDataDds()
        {
            var store = DynamicDataStoreFactory.Instance.CreateStore(typeof(OptimizelyDataDds));
            var list = store.Items<OptimizelyDataDds>();

            // Returns null on an empty store; only the first record is ever read.
            return list.FirstOrDefault();
        }
    }

    public enum OptimizelyDataStateAction
    {
        Loading,
        Finished
    }
}
