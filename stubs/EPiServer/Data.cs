// Stand-in for the content platform's API: the dynamic data store, keeping each store type's rows
// in one JSON file under the site's App_Data folder.
using EPiServer.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace EPiServer.Data
{
    public class Identity
    {
        public Guid ExternalId { get; set; }

        public static Identity NewIdentity(Guid externalId)
        {
            return new Identity { ExternalId = externalId };
        }
    }
}

namespace EPiServer.Data.Dynamic
{
    internal static class Hosting
    {
        /// <summary>
        /// The site's folder when the code runs in a site, else null. Read from the application
        /// domain, as touching System.Web's runtime outside a site replaces the configuration that
        /// ConfigurationManager reads.
        /// </summary>
        public static string ApplicationPath
        {
            get { return AppDomain.CurrentDomain.GetData(".appPath") as string; }
        }
    }

    public interface IDynamicData
    {
        Identity Id { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class EPiServerDataStoreAttribute : Attribute
    {
        public bool AutomaticallyRemapStore { get; set; }
    }

    public class DynamicDataStoreFactory
    {
        public static DynamicDataStoreFactory Instance { get; } = new DynamicDataStoreFactory();

        public DynamicDataStore CreateStore(Type storeType)
        {
            return new DynamicDataStore(storeType);
        }
    }

    public class DynamicDataStore
    {
        private static readonly object _lock = new object();
        private readonly string _path;

        public DynamicDataStore(Type storeType)
        {
            _path = Path.Combine(Hosting.ApplicationPath ?? Environment.CurrentDirectory, "App_Data", storeType.FullName + ".json");
        }

        public Identity Save(object value)
        {
            var data = value as IDynamicData;
            return Save(value, data != null && data.Id != null ? data.Id : Identity.NewIdentity(Guid.NewGuid()));
        }

        /// <summary>
        /// Replaces the row stored under the id, or adds one.
        /// </summary>
        public Identity Save(object value, Identity id)
        {
            lock (_lock)
            {
                var rows = ReadRows();
                var row = new JObject { ["Id"] = id.ExternalId, ["Item"] = JObject.FromObject(value) };
                var index = rows.FindIndex(item => item.Value<string>("Id") == id.ExternalId.ToString());
                if (index >= 0)
                {
                    rows[index] = row;
                }
                else
                {
                    rows.Add(row);
                }
                Directory.CreateDirectory(Path.GetDirectoryName(_path));
                File.WriteAllText(_path, new JArray(rows).ToString(Formatting.None));
            }
            return id;
        }

        /// <summary>
        /// Each call reads the rows anew, so every item is a fresh object carrying its row's id.
        /// </summary>
        public IEnumerable<T> Items<T>()
        {
            List<JObject> rows;
            lock (_lock)
            {
                rows = ReadRows();
            }
            return rows.Select(row =>
            {
                var item = row["Item"].ToObject<T>();
                var data = item as IDynamicData;
                if (data != null)
                {
                    data.Id = Identity.NewIdentity(Guid.Parse(row.Value<string>("Id")));
                }
                return item;
            }).ToList();
        }

        private List<JObject> ReadRows()
        {
            return File.Exists(_path) ? JArray.Parse(File.ReadAllText(_path)).Children<JObject>().ToList() : new List<JObject>();
        }
    }
}
