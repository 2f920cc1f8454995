/*
 * Event variant whose is_editable value binds as object, so any JSON shape is accepted.
 */
using Newtonsoft.Json;

namespace Jallenor.Optimizely.Client.Data.Events
{
    public class InPageEvent : Event
    {
        [JsonProperty("is_editable")]
        public new object IsEditable { get; set; }
    }
}
