using Newtonsoft.Json;
using System;

namespace Jallenor.Optimizely.Client.Data.Common
{
    /// <summary>
    /// Optimizely Variation Reach class.
    /// <see cref="https://developers.optimizely.com/rest/reference/#reach"/>
    /// </summary>
    public class VariationReach
    {
        /// <summary>
        /// Gets or sets the value of count.
        /// </summary>
        [JsonProperty("count")]
        public Int64? Count { get; set; }

        /// <summary>
        /// Gets or sets the value of name.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the value of variation_id.
        /// </summary>
        [JsonProperty("variation_id")]
        public string VariationId { get; set; }

        /// <summary>
        /// Gets or sets the value of variation_reach.
        /// </summary>
        [JsonProperty("variation_reach")]
        public decimal? VariationReachValue { get; set; }
    }
}
