using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Jallenor.Optimizely.Client.Data.Common
{
    /// <summary>
    /// Optimizely Action base class.
    /// <see cref="https://developers.optimizely.com/rest/reference/#experiment_properties"/>
    /// </summary>
    public class Action
    {
        /// <summary>
        /// Gets or sets the value of changes.
        /// </summary>
        [JsonProperty("changes")]
        public IList<Change> Changes { get; set; }

        /// <summary>
        /// Gets or sets the value of page_id.
        /// </summary>
        [JsonProperty("page_id")]
        public Int64? PageId { get; set; }
    }
}
