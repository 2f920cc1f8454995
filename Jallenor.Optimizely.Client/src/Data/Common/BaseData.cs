/*
 * Shared JSON-mapped fields (name, numeric id, creation and modification times) that the page,
 * project, experiment and custom event models inherit.
 */
using System;
using Newtonsoft.Json;

namespace Jallenor.Optimizely.Client.Data.Common
{
    public class BaseData
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("created")]
        public DateTime? Created { get; set; }

        [JsonProperty("id")]
        public long? IdOriginal { get; set; }

        [JsonProperty("last_modified")]
        public DateTime? LastModified { get; set; }
    }
}
