using Newtonsoft.Json;
using Jallenor.Optimizely.Client.Data.Common;
using System;
using System.Collections.Generic;

namespace Jallenor.Optimizely.Client.Data.Campaigns
{
    /// <summary>
    /// Optimizely Campaign Results class.
    /// <see cref="https://developers.optimizely.com/rest/reference/#campaign_results"/>
    /// </summary>
    public class CampaignResults
    {
        /// <summary>
        /// Gets or sets the campaign id.
        /// </summary>
        [JsonProperty("campaign_id")]
        public Int64? CampaignId { get; set; }

        /// <summary>
        /// Gets or sets the confidence threshold.
        /// </summary>
        [JsonProperty("confidence_threshold")]
        public decimal? ConfidenceThreshold { get; set; }

        /// <summary>
        /// Gets or sets the end time.
        /// </summary>
        [JsonProperty("end_time")]
        public DateTime? EndTime { get; set; }

        /// <summary>
        /// Gets or sets the metrics.
        /// </summary>
        [JsonProperty("metrics")]
        public IList<MetricResults> Metrics { get; set; }

        /// <summary>
        /// Gets or sets the start time.
        /// </summary>
        [JsonProperty("start_time")]
        public DateTime? StartTime { get; set; }
    }
}
