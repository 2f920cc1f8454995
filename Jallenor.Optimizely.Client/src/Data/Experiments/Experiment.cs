/*
 * Maps an experiment from JSON: the BaseData fields plus project and campaign ids, variations,
 * changes, metrics and a schedule, with type, status and audience conditions as plain strings. The
 * list properties have no initializer, so each stays null when its key is missing.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Jallenor.Optimizely.Client.Data.Common;

namespace Jallenor.Optimizely.Client.Data.Experiments
{
    public class Experiment : BaseData
    {
        [JsonProperty("project_id")]
        public long? ProjectId { get; set; }

        [JsonProperty("variations")]
        public IList<Variation> Variations { get; set; }

        /// <summary>
        /// Kept as a raw string, so any structure inside it is not parsed by this model.
        /// </summary>
        [JsonProperty("audience_conditions")]
        public string AudienceConditions { get; set; }

        [JsonProperty("campaign_id")]
        public long? CampaignId { get; set; }

        [JsonProperty("changes")]
        public IList<Change> Changes { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("holdback")]
        public long? Holdback { get; set; }

        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("metrics")]
        public IList<Metric> Metrics { get; set; }

        [JsonProperty("schedule")]
        public Schedule Schedule { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("is_classic")]
        public bool? IsClassic { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }
    }
}
