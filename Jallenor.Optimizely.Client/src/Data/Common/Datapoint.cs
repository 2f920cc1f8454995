/*
 * Statistical figures for one result, read from JSON. The numeric fields are decimal, so JSON
 * numbers keep their decimal digits without binary rounding. The visitor count is a whole number.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Jallenor.Optimizely.Client.Data.Common
{
    public class Datapoint
    {
        [JsonProperty("confidence_interval")]
        public IList<decimal> ConfidenceInterval { get; set; }

        [JsonProperty("is_most_conclusive")]
        public bool? IsMostConclusive { get; set; }

        [JsonProperty("is_significant")]
        public bool? IsSignificant { get; set; }

        [JsonProperty("significance")]
        public decimal? Significance { get; set; }

        [JsonProperty("value")]
        public decimal? Value { get; set; }

        [JsonProperty("visitors_remaining")]
        public long? VisitorsRemaining { get; set; }
    }
}
