/*
 * Style values referenced by Change.Css, each mapped to the hyphenated CSS property name used as
 * its JSON key. Every value is a string, so units and colour notations pass through unconverted. A
 * null property is left out when serialized with null values ignored, as the HTTP layer does for
 * request bodies.
 */
using Newtonsoft.Json;

namespace Jallenor.Optimizely.Client.Data.Common
{
    public class CssAttribute
    {
        [JsonProperty("background-color")]
        public string BackgroundColor { get; set; }

        [JsonProperty("background-image")]
        public string BackgroundImage { get; set; }

        [JsonProperty("border-color")]
        public string BorderColor { get; set; }

        [JsonProperty("border-style")]
        public string BorderStyle { get; set; }

        [JsonProperty("border-width")]
        public string BorderWidth { get; set; }

        [JsonProperty("color")]
        public string Color { get; set; }

        [JsonProperty("font-size")]
        public string FontSize { get; set; }

        [JsonProperty("font-weight")]
        public string FontWeight { get; set; }

        [JsonProperty("height")]
        public string Height { get; set; }

        [JsonProperty("position")]
        public string Position { get; set; }

        [JsonProperty("width")]
        public string Width { get; set; }
    }
}
