using Newtonsoft.Json;
using Jallenor.Optimizely.Client.Data.Common;
using System;
using System.Collections.Generic;
using Action = Jallenor.Optimizely.Client.Data.Common.Action;

namespace Jallenor.Optimizely.Client.Data.Campaigns
{
    /// <summary>
    /// Optimizely Campaign base class.
    /// <see cref="https://developers.optimizely.com/rest/reference/#campaigns"/>
    /// </summary>
    public class Campaign : BaseData
    {
        /// <summary>
        /// Gets or sets the project id.
        /// </summary>
        [JsonProperty("project_id")]
        public Int64? ProjectId { get; set; }

        /// <summary>
        /// Gets or sets the value of changes.
        /// </summary>
        [JsonProperty("changes")]
        public IList<Change> Changes { get; set; }

        /// <summary>
        /// Gets or sets the value of earliest.
        /// </summary>
        [JsonProperty("earliest")]
        public DateTime? Earliest { get; set; }

        /// <summary>
        /// Gets or sets the value of experiment_ids.
        /// </summary>
        [JsonProperty("experiment_ids")]
        public IList<Int64> ExperimentIds { get; set; }

        /// <summary>
        /// Gets or sets the value of holdback.
        /// </summary>
        [JsonProperty("holdback")]
        public int? Holdback { get; set; }

        /// <summary>
        /// Gets or sets the value of latest.
        /// </summary>
        [JsonProperty("latest")]
        public DateTime? Latest { get; set; }

        /// <summary>
        /// Gets or sets the value of metrics.
        /// </summary>
        [JsonProperty("metrics")]
        public IList<Metric> Metrics { get; set; }

        /// <summary>
        /// Gets or sets the value of page_ids.
        /// </summary>
        [JsonProperty("page_ids")]
        public IList<Int64> PageIds { get; set; }

        /// <summary>
        /// Gets or sets the value of type.
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets the value of status.
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; }
    }
}
