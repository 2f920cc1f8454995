/*
 * Element attributes carried by Change.Attributes. Each string maps one-to-one to its JSON key,
 * and the two flags are nullable, so an absent key stays distinct from false.
 */
using Newtonsoft.Json;

namespace Jallenor.Optimizely.Client.Data.Common
{
    public class ChangeAttribute
    {
        [JsonProperty("class")]
        public string Class { get; set; }

        [JsonProperty("hide")]
        public bool? Hide { get; set; }

        [JsonProperty("href")]
        public string Href { get; set; }

        [JsonProperty("html")]
        public string Html { get; set; }

        [JsonProperty("remove")]
        public bool? Remove { get; set; }

        [JsonProperty("src")]
        public string Src { get; set; }

        [JsonProperty("style")]
        public string Style { get; set; }

        [JsonProperty("text")]
        public string Text { get; set; }
    }
}
