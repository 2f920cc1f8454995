/*
 * Adds a page id and an in-page config, which holds a selector string, to the custom event fields.
 */
using Newtonsoft.Json;
using Jallenor.Optimizely.Client.Data.Common;

namespace Jallenor.Optimizely.Client.Data.Events
{
    public class Event : CustomEvent
    {
        [JsonProperty("config")]
        public InPageEventConfig Config { get; set; }

        [JsonProperty("page_id")]
        public long? PageId { get; set; }
    }
}
