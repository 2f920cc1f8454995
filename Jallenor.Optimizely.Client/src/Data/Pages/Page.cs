/*
 * Maps a page from JSON: the BaseData fields plus its project id, editor URL, activation code and
 * type, conditions, category and key.
 */
using Newtonsoft.Json;
using Jallenor.Optimizely.Client.Data.Common;

namespace Jallenor.Optimizely.Client.Data.Pages
{
    public class Page : BaseData
    {
        [JsonProperty("edit_url")]
        public string EditUrl { get; set; }

        [JsonProperty("project_id")]
        public long? ProjectId { get; set; }

        /// <summary>
        /// ActivationCode and Conditions are plain strings, so any script or structure in them
        /// passes through unparsed.
        /// </summary>
        [JsonProperty("activation_code")]
        public string ActivationCode { get; set; }

        [JsonProperty("activation_type")]
        public string ActivationType { get; set; }

        [JsonProperty("archived")]
        public bool? Archived { get; set; }

        [JsonProperty("category")]
        public string Category { get; set; }

        [JsonProperty("conditions")]
        public string Conditions { get; set; }

        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("page_type")]
        public string PageType { get; set; }
    }
}
