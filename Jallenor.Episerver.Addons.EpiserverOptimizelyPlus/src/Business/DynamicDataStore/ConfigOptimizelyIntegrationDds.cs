/*
 * Persists the single integration configuration in the Dynamic Data Store: project ids, a personal
 * token and an audience-sync flag. Save overwrites the first stored record if there is one,
 * otherwise it adds one. GetOptimizelyIntegrationConfiguration reads that record back and returns
 * null when the store is empty. Other code uses the stored SynchronizeAudiences flag and the first
 * project id to decide whether to push saved visitor groups.
 */
using EPiServer.Data;
using EPiServer.Data.Dynamic;
using System.Collections.Generic;
using System.Linq;

namespace Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Business.DynamicDataStore
{
    /// <summary>
    /// AutomaticallyRemapStore lets the store's schema follow changes to this class's properties
    /// instead of failing on a mismatch.
    /// </summary>
    [EPiServerDataStore(AutomaticallyRemapStore = true)]
    public class ConfigOptimizelyIntegrationDds : IDynamicData
    {
        public Identity Id { get; set; }
        public List<string> ListProjectId { get; set; }
        public string PersonalToken { get; set; }
        /// <summary>
        /// Null means unset; the visitor group handler only syncs when this is true.
        /// </summary>
        public bool? SynchronizeAudiences { get; set; }

        public ConfigOptimizelyIntegrationDds()
        {
            Initialize();
        }
        public ConfigOptimizelyIntegrationDds(List<string> projectIdList, string personalToken, bool? synchronizeAudiences)
        {
            Initialize();
            // The list is kept by reference, not copied, and a null argument replaces the empty
            // list set by Initialize.
            ListProjectId = projectIdList;
            PersonalToken = personalToken;
            SynchronizeAudiences = synchronizeAudiences;
        }
        protected void Initialize()
        {
            this.Id = Identity.NewIdentity(System.Guid.NewGuid());
            this.ListProjectId = new List<string>();
            this.PersonalToken = string.Empty;
            this.SynchronizeAudiences = null;
        }
        public void Save()
        {
            var store = DynamicDataStoreFactory.Instance.CreateStore(typeof(ConfigOptimizelyIntegrationDds));
            var existItem = GetOptimizelyIntegrationConfiguration();
            if (existItem != null)
            {
                // Writing under the existing Id replaces the stored configuration, so only one
                // record is kept.
                store.Save(this, existItem.Id);
            }
            else
            {
                store.Save(this);
            }
        }

        public static ConfigOptimizelyIntegrationDds GetOptimizelyIntegrationConfiguration()
        {
            var store = DynamicDataStoreFactory.Instance.CreateStore(typeof(ConfigOptimizelyIntegrationDds));
            var list = store.Items<ConfigOptimizelyIntegrationDds>();

            // Returns null when nothing has been saved yet.
            return list.FirstOrDefault();
        }
    }
}
