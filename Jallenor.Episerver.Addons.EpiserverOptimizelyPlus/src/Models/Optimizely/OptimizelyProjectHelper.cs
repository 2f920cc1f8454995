using EPiServer.Data.Dynamic;
using Jallenor.Optimizely.Client.Data.Audiences;
using Jallenor.Optimizely.Client.Data.Events;
using Jallenor.Optimizely.Client.Data.Pages;
using Jallenor.Optimizely.Client.Data.Projects;
using System.Collections.Generic;

namespace Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Models.Optimizely
{
    /// <summary>
    /// Class OptimizelyProjectHelper.
    /// </summary>
    [EPiServerDataStore(AutomaticallyRemapStore = true)]
    public class OptimizelyProjectHelper
    {
        /// <summary>
        /// Gets or sets the project identifier.
        /// </summary>
        /// <value>The project identifier.</value>
        public long ProjectId { get; set; }

        /// <summary>
        /// Gets or sets the project.
        /// </summary>
        /// <value>The project.</value>
        public Project Project { get; set; }

        /// <summary>
        /// Gets or sets the experiments helper.
        /// </summary>
        /// <value>The experiments helper.</value>
        public List<OptimizelyExperimentHelper> ExperimentsHelper { get; set; }

        /// <summary>
        /// Gets or sets the pages.
        /// </summary>
        /// <value>The pages.</value>
        public IList<Page> Pages { get; set; }

        /// <summary>
        /// Gets or sets the events.
        /// </summary>
        /// <value>The events.</value>
        public IList<Event> Events { get; set; }

        /// <summary>
        /// Gets or sets the audiences.
        /// </summary>
        /// <value>The audiences.</value>
        public IList<Audience> Audiences { get; set; }
    }
}
