using Newtonsoft.Json;
using Jallenor.Optimizely.Client.Data.Common;
using System;

namespace Jallenor.Optimizely.Client.Data.Attributes
{
    /// <summary>
    /// Optimizely Attribute base class.
    /// <see cref="https://developers.optimizely.com/rest/reference/#attributes"/>
    /// </summary>
    public class Attribute : BaseData
    {
        /// <summary>
        /// Gets or sets the key.
        /// </summary>
        [JsonProperty("key")]
        public string Key { get; set; }

        /// <summary>
        /// Gets or sets the project id.
        /// </summary>
        [JsonProperty("project_id")]
        public Int64? ProjectId { get; set; }

        /// <summary>
        /// Gets or sets the value of archived.
        /// </summary>
        [JsonProperty("archived")]
        public bool? Archived { get; set; }

        /// <summary>
        /// Gets or sets the value of description.
        /// </summary>
        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the value of condition_type.
        /// </summary>
        [JsonProperty("condition_type")]
        public string ConditionType { get; set; }
    }
}
