using EPiServer.Data.Dynamic;
using Jallenor.Optimizely.Client.Data.Experiments;

namespace Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Models.Optimizely
{
    /// <summary>
    /// Class OptimizelyExperimentHelper.
    /// </summary>
    [EPiServerDataStore(AutomaticallyRemapStore = true)]
    public class OptimizelyExperimentHelper
    {
        /// <summary>
        /// Gets or sets the experiment identifier.
        /// </summary>
        /// <value>The experiment identifier.</value>
        public long ExperimentId { get; set; }

        /// <summary>
        /// Gets or sets the experiment.
        /// </summary>
        /// <value>The experiment.</value>
        public Experiment Experiment { get; set; }

        /// <summary>
        /// Gets or sets the experiment results.
        /// </summary>
        /// <value>The experiment results.</value>
        public ExperimentResults ExperimentResults { get; set; }
    }
}
