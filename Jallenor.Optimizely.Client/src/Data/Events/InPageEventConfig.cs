/*
 * Holds the selector string carried by an event's config object.
 */
using Newtonsoft.Json;

namespace Jallenor.Optimizely.Client.Data.Events
{
    public class InPageEventConfig
    {
        [JsonProperty("selector")]
        public string Selector { get; set; }
    }
}
