using Jallenor.Optimizely.Client.Data.Common;
using System.Collections.Generic;

namespace Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Models.Optimizely
{
    /// <summary>
    /// Class OptimizelyVariationModel.
    /// </summary>
    public class OptimizelyVariationModel
    {
        /// <summary>
        /// Gets or sets the variation identifier.
        /// </summary>
        /// <value>The variation identifier.</value>
        public long VariationId { get; set; }

        /// <summary>
        /// Gets or sets the name of the variation.
        /// </summary>
        /// <value>The name of the variation.</value>
        public string VariationName { get; set; }

        /// <summary>
        /// Null until assigned. Each entry carries its own Goal, so one variation can hold results
        /// for several goals.
        /// </summary>
        public List<OptimizelyVariationResultModel> Results { get; set; }
    }
}
