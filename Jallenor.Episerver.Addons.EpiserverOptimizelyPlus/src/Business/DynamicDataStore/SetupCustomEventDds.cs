/*
 * Stores code snippets keyed by virtual path in the Dynamic Data Store. Save looks up a record
 * with the same VirtualPath as this instance and overwrites it, or adds a new record when there is
 * no match, so each path holds at most one snippet. GetSetupCustomEventDds does that lookup and
 * relies on VirtualPath being set first. GetListSetupCustomEventDds returns every stored snippet.
 */
using EPiServer.Data;
using EPiServer.Data.Dynamic;
using System.Collections.Generic;
using System.Linq;

namespace Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Business.DynamicDataStore
{
    [EPiServerDataStore(AutomaticallyRemapStore = true)]
    public class SetupCustomEventDds : IDynamicData
    {
        public Identity Id { get; set; }
        public string VirtualPath { get; set; }
        public string CodeSnippet { get; set; }

        public SetupCustomEventDds()
        {
            Initialize();
        }
        public SetupCustomEventDds(string virtualPath, string codeSnippet)
        {
            Initialize();
            VirtualPath = virtualPath;
            CodeSnippet = codeSnippet;
        }
        protected void Initialize()
        {
            this.Id = Identity.NewIdentity(System.Guid.NewGuid());
            // Defaults to empty strings, so a Save before the path is set matches or creates the
            // record for the empty path.
            this.VirtualPath = string.Empty;
            this.CodeSnippet = string.Empty;
        }
        public void Save()
        {
            var store = DynamicDataStoreFactory.Instance.CreateStore(typeof(SetupCustomEventDds));
            var existItem = GetSetupCustomEventDds();
            if (existItem != null)
            {
                // Overwrites the existing record for this path instead of adding a duplicate.
                store.Save(this, existItem.Id);
            }
            else
            {
                store.Save(this);
            }
        }

        public SetupCustomEventDds GetSetupCustomEventDds()
        {
            var store = DynamicDataStoreFactory.Instance.CreateStore(typeof(SetupCustomEventDds));
            var list = store.Items<SetupCustomEventDds>();

            // String.Equals is ordinal and case-sensitive, so "/Home" and "/home" are kept as
            // separate records.
            return list.FirstOrDefault(item => item.VirtualPath.Equals(this.VirtualPath));
        }

        public static List<SetupCustomEventDds> GetListSetupCustomEventDds()
        {
            var store = DynamicDataStoreFactory.Instance.CreateStore(typeof(SetupCustomEventDds));
            var list = store.Items<SetupCustomEventDds>();

            // Loads every stored record into memory at once.
            return list.ToList();
        }
    }
}
