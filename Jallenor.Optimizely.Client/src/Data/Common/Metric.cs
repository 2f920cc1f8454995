/*
 * One experiment metric: the id of the event it tracks, plus aggregator, field and scope strings
 * kept as received.
 */
using Newtonsoft.Json;

namespace Jallenor.Optimizely.Client.Data.Common
{
    public class Metric
    {
        [JsonProperty("aggregator")]
        public string Aggregator { get; set; }

        [JsonProperty("event_id")]
        public long? EventId { get; set; }

        [JsonProperty("field")]
        public string Field { get; set; }

        [JsonProperty("scope")]
        public string Scope { get; set; }
    }
}
