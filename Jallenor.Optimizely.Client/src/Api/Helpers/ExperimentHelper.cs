using System.Collections.Generic;
using Jallenor.Optimizely.Client.Data.Experiments;

namespace Jallenor.Optimizely.Client.Api.Helpers
{
    /// <summary>
    /// Description of the ExperimentHelper class.
    /// </summary>
    public class ExperimentHelper
    {
        /// <summary>
        /// Gets or sets the experiments.
        /// </summary>
        /// <value>The experiments.</value>
        public IList<Experiment> Experiments { get; set; }

        /// <summary>
        /// Gets or sets the link.
        /// </summary>
        /// <value>The link.</value>
        public IEnumerable<string> Link { get; set; }
    }
}
