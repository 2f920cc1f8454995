/*
 * Holds an audience's name and its created and modified times as strings.
 */
namespace Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Models.Optimizely
{
    public class OptimizelyAudienceModel
    {
        public string AudienceName { get; set; }

        public string Created { get; set; }

        public string Modified { get; set; }
    }
}
