/*
 * Describes one event by its name, category, type and API name, all as strings.
 */
namespace Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Models.Optimizely
{
    public class OptimizelyEventModel
    {
        public string Name { get; set; }
        public string Category { get; set; }
        public string EventType { get; set; }
        public string ApiName { get; set; }
    }
}
