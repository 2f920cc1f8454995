/*
 * Event model built on BaseData, which Event and then InPageEvent extend in turn. All flags and
 * ids are nullable, so keys missing from the JSON stay null.
 */
using Newtonsoft.Json;
using Jallenor.Optimizely.Client.Data.Common;

namespace Jallenor.Optimizely.Client.Data.Events
{
    public class CustomEvent : BaseData
    {
        [JsonProperty("archived")]
        public bool? Archived { get; set; }

        [JsonProperty("category")]
        public string Category { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("event_type")]
        public string EventType { get; set; }

        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("project_id")]
        public long? ProjectId { get; set; }

        [JsonProperty("is_classic")]
        public bool? IsClassic { get; set; }

        /// <summary>
        /// Typed bool? here. InPageEvent hides it with an object-typed property that uses the same
        /// JSON key.
        /// </summary>
        [JsonProperty("is_editable")]
        public bool? IsEditable { get; set; }
    }
}
