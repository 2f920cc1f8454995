/*
 * Pairs an integer ID with a name for one block item.
 */
namespace Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Models.Optimizely
{
    public class OptimizelyBlockItemModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
