using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Jallenor.Optimizely.Client.Data.Common
{
    /// <summary>
    /// Optimizely Variation base class.
    /// <see cref="https://developers.optimizely.com/rest/reference/#experiment_properties"/>
    /// </summary>
    public class Variation
    {
        /// <summary>
        /// Gets or sets the value of actions.
        /// </summary>
        [JsonProperty("actions")]
        public IList<Action> Actions { get; set; }

        /// <summary>
        /// Gets or sets the value of archived.
        /// </summary>
        [JsonProperty("archived")]
        public bool? Archived { get; set; }

        /// <summary>
        /// Gets or sets the value of the variation key.
        /// </summary>
        [JsonProperty("key")]
        public string Key { get; set; }

        /// <summary>
        /// Gets or sets the value of the variation name.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the value of variation_id.
        /// </summary>
        [JsonProperty("variation_id")]
        public Int64? VariationId { get; set; }

        /// <summary>
        /// Gets or sets the value of weight.
        /// </summary>
        [JsonProperty("weight")]
        public Int64? Weight { get; set; }
    }
}
