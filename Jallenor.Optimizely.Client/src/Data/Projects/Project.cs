/*
 * Project model with its nested web snippet settings. Project extends BaseData with account,
 * platform, status, SDK list and confidence threshold. WebSnippet holds the script-build flags,
 * and every one of them is nullable. JSON that omits an option therefore leaves it null rather
 * than false.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Jallenor.Optimizely.Client.Data.Common;

namespace Jallenor.Optimizely.Client.Data.Projects
{
    public class Project : BaseData
    {
        [JsonProperty("confidence_threshold")]
        public decimal? ConfidenceThreshold { get; set; }

        [JsonProperty("dcp_service_id")]
        public long? DcpServiceId { get; set; }

        [JsonProperty("platform")]
        public string Platform { get; set; }

        /// <summary>
        /// Stays null when the key is absent, because nothing initializes the list.
        /// </summary>
        [JsonProperty("sdks")]
        public IList<string> Sdks { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("web_snippet")]
        public WebSnippet WebSnippet { get; set; }

        [JsonProperty("account_id")]
        public long? AccountId { get; set; }

        [JsonProperty("is_classic")]
        public bool? IsClassic { get; set; }

        [JsonProperty("socket_token")]
        public string SocketToken { get; set; }
    }

    /// <summary>
    /// When this object is sent through the HTTP layer with null values ignored, only the flags
    /// that are set appear in the body. This lets a caller send a single option.
    /// </summary>
    public class WebSnippet
    {
        [JsonProperty("enable_force_variation")]
        public bool? EnableForceVariation { get; set; }

        [JsonProperty("exclude_disabled_experiments")]
        public bool? ExcludeDisabledExperiments { get; set; }

        [JsonProperty("exclude_names")]
        public bool? ExcludeNames { get; set; }

        [JsonProperty("include_jquery")]
        public bool? IncludeJquery { get; set; }

        [JsonProperty("ip_anonymization")]
        public bool? IpAnonymization { get; set; }

        [JsonProperty("ip_filter")]
        public bool? IpFilter { get; set; }

        [JsonProperty("library")]
        public string Library { get; set; }

        [JsonProperty("project_javascript")]
        public string ProjectJavascript { get; set; }

        /// <summary>
        /// Revision and file size are read as whole numbers. Nothing in this model computes them.
        /// </summary>
        [JsonProperty("code_revision")]
        public long? CodeRevision { get; set; }

        [JsonProperty("js_file_size")]
        public long? JsFileSize { get; set; }
    }
}
