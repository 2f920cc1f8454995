/*
 * Holds only a page's name, as a string.
 */
namespace Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Models.Optimizely
{
    public class OptimizelyPageModel
    {
        public string Name { get; set; }
    }
}
