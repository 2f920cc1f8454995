/*
 * Result summary for one experiment: a start and end time, a confidence threshold, per-metric
 * results and reach. ExperimentVariationReach splits visitor counts between baseline and treatment
 * and keys per-variation reach by JSON property name.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Jallenor.Optimizely.Client.Data.Common;

namespace Jallenor.Optimizely.Client.Data.Experiments
{
    public class ExperimentResults
    {
        [JsonProperty("confidence_threshold")]
        public decimal? ConfidenceThreshold { get; set; }

        [JsonProperty("end_time")]
        public DateTime? EndTime { get; set; }

        [JsonProperty("experiment_id")]
        public long? ExperimentId { get; set; }

        [JsonProperty("metrics")]
        public IList<MetricResults> Metrics { get; set; }

        [JsonProperty("reach")]
        public ExperimentVariationReach Reach { get; set; }

        [JsonProperty("start_time")]
        public DateTime? StartTime { get; set; }
    }

    public class ExperimentVariationReach
    {
        /// <summary>
        /// Counts are long while reach values are decimal, so reach keeps fractional values
        /// exactly.
        /// </summary>
        [JsonProperty("baseline_count")]
        public long? BaselineCount { get; set; }

        [JsonProperty("baseline_reach")]
        public decimal? BaselineReach { get; set; }

        [JsonProperty("total_count")]
        public long? TotalCount { get; set; }

        [JsonProperty("treatment_count")]
        public long? TreatmentCount { get; set; }

        [JsonProperty("treatment_reach")]
        public decimal? TreatmentReach { get; set; }

        /// <summary>
        /// Keyed by the property names of the JSON "variations" object, so lookups need those exact
        /// keys.
        /// </summary>
        [JsonProperty("variations")]
        public IDictionary<string, VariationReach> Variations { get; set; }
    }
}
