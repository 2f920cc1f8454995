using Newtonsoft.Json;
using System;

namespace Jallenor.Optimizely.Client.Data.Common
{
    /// <summary>
    /// Optimizely Schedule base class.
    /// <see cref="https://developers.optimizely.com/rest/reference/#campaign_properties"/>
    /// </summary>
    public class Schedule
    {
        /// <summary>
        /// Gets or sets the start time.
        /// </summary>
        [JsonProperty("start_time")]
        public DateTime? StartTime { get; set; }

        /// <summary>
        /// Gets or sets the end time.
        /// </summary>
        [JsonProperty("end_time")]
        public DateTime? EndTime { get; set; }

        /// <summary>
        /// Gets or sets the time zone.
        /// </summary>
        [JsonProperty("time_zone")]
        public string TimeZone { get; set; }
    }
}
