using Newtonsoft.Json;
using System;

namespace Jallenor.Optimizely.Client.Data.Common
{
    /// <summary>
    /// Optimizely Variant Results class.
    /// <see cref="https://developers.optimizely.com/rest/reference/#variation_results"/>
    /// </summary>
    public class VariantResults
    {
        /// <summary>
        /// Gets or sets the value of experiment_id.
        /// </summary>
        [JsonProperty("experiment_id")]
        public Int64? ExperimentId { get; set; }

        /// <summary>
        /// Gets or sets the value of is_baseline.
        /// </summary>
        [JsonProperty("is_baseline")]
        public bool? IsBaseline { get; set; }

        /// <summary>
        /// Gets or sets the value of level.
        /// </summary>
        [JsonProperty("level")]
        public string Level { get; set; }

        /// <summary>
        /// Gets or sets the value of lift.
        /// </summary>
        [JsonProperty("lift")]
        public Datapoint Lift { get; set; }

        /// <summary>
        /// Gets or sets the value of name.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the value of rate.
        /// </summary>
        [JsonProperty("rate")]
        public decimal? Rate { get; set; }

        /// <summary>
        /// Gets or sets the value of total_increase.
        /// </summary>
        [JsonProperty("total_increase")]
        public Datapoint TotalIncrease { get; set; }

        /// <summary>
        /// Gets or sets the value of value.
        /// </summary>
        [JsonProperty("value")]
        public decimal? Value { get; set; }

        /// <summary>
        /// Gets or sets the value of variation_id.
        /// </summary>
        [JsonProperty("variation_id")]
        public string VariationId { get; set; }
    }
}
