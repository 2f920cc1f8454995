/*
 * Maps one change entry of an experiment from JSON. One flat class carries the fields for several
 * kinds of change, so which properties are filled depends on the payload, and the rest stay null.
 * Element attributes, CSS values and move instructions are nested in their own classes.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Jallenor.Optimizely.Client.Data.Common
{
    public class Change
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("allow_additional_redirect")]
        public bool? AllowAdditionalRedirect { get; set; }

        [JsonProperty("async")]
        public bool? Async { get; set; }

        [JsonProperty("attributes")]
        public ChangeAttribute Attributes { get; set; }

        [JsonProperty("config")]
        public string Config { get; set; }

        /// <summary>
        /// The JSON key is "selector", although the property is named CssSelector.
        /// </summary>
        [JsonProperty("selector")]
        public string CssSelector { get; set; }

        [JsonProperty("css")]
        public CssAttribute Css { get; set; }

        [JsonProperty("dependencies")]
        public IList<string> Dependencies { get; set; }

        [JsonProperty("destination")]
        public string Destination { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("operator")]
        public string Operator { get; set; }

        [JsonProperty("preserve_parameters")]
        public bool? PreserveParameters { get; set; }

        [JsonProperty("rearrange")]
        public Rearrange Rearrange { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }

        [JsonProperty("extension_id")]
        public string ExtensionId { get; set; }

        /// <summary>
        /// This id is a string, unlike the nullable long id that BaseData maps.
        /// </summary>
        [JsonProperty("id")]
        public string IdOriginal { get; set; }

        [JsonProperty("src")]
        public string Src { get; set; }
    }
}
