using Newtonsoft.Json;
using Jallenor.Optimizely.Client.Data.Common;
using System;

namespace Jallenor.Optimizely.Client.Data.Audiences
{
    /// <summary>
    /// Optimizely Audience base class.
    /// <see cref="https://developers.optimizely.com/rest/reference/#audiences"/>
    /// </summary>
    public class Audience : BaseData
    {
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
        /// Gets or sets the value of conditions.
        /// </summary>
        [JsonProperty("conditions")]
        public string Conditions { get; set; }

        /// <summary>
        /// Gets or sets the value of description.
        /// </summary>
        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the value of is_classic.
        /// </summary>
        [JsonProperty("is_classic")]
        public bool? IsClassic { get; set; }

        /// <summary>
        /// Gets or sets the value of segmentation.
        /// </summary>
        [JsonProperty("segmentation")]
        public bool? Segmentation { get; set; }
    }
}
