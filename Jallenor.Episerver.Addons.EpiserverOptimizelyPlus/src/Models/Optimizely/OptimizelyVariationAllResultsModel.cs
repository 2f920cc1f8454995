/*
 * Pairs a metric name with a list of per-variant results, each keyed by a string.
 */
using Jallenor.Optimizely.Client.Data.Common;
using System.Collections.Generic;

namespace Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Models.Optimizely
{
    public class OptimizelyVariationAllResultsModel
    {
        public List<KeyValuePair<string, VariantResults>> ResultsVariant { get; set; }
        public string MetricName { get; set; }
    }
}
