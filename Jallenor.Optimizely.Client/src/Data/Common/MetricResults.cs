/*
 * Extends Metric with per-variant results, keyed by the property names of the JSON object.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Jallenor.Optimizely.Client.Data.Common
{
    public class MetricResults : Metric
    {
        [JsonProperty("results")]
        public IDictionary<string, VariantResults> Results { get; set; }
    }
}
