/*
 * Move instruction nested in a Change. Its insertSelector key is camelCase, unlike the snake_case
 * keys elsewhere.
 */
using Newtonsoft.Json;

namespace Jallenor.Optimizely.Client.Data.Common
{
    public class Rearrange
    {
        [JsonProperty("operator")]
        public string Operator { get; set; }

        [JsonProperty("insertSelector")]
        public string InsertSelector { get; set; }
    }
}
