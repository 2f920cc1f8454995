using System.Collections.Generic;

namespace Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Models.Optimizely
{
    /// <summary>
    /// Class OptimizelyExperimentModel.
    /// </summary>
    public class OptimizelyExperimentModel
    {
        /// <summary>
        /// Gets or sets the experiment identifier.
        /// </summary>
        /// <value>The experiment identifier.</value>
        public long ExperimentId { get; set; }

        /// <summary>
        /// Gets or sets the name of the experiment.
        /// </summary>
        /// <value>The name of the experiment.</value>
        public string ExperimentName { get; set; }

        /// <summary>
        /// Gets or sets the created.
        /// </summary>
        /// <value>The created.</value>
        public string Created { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="OptimizelyExperimentModel"/> is selected.
        /// </summary>
        /// <value><c>true</c> if selected; otherwise, <c>false</c>.</value>
        public bool Selected { get; set; }

        /// <summary>
        /// Gets or sets the variations.
        /// </summary>
        /// <value>The variations.</value>
        public List<OptimizelyVariationModel> Variations { get; set; }
    }
}
