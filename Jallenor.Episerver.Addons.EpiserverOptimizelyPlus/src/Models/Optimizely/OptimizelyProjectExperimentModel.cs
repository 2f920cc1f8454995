using System.Collections.Generic;

namespace Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Models.Optimizely
{
    /// <summary>
    /// Project view model that also carries pages, events and audiences, unlike
    /// OptimizelyProjectModel. Events are grouped by type through OptimizelyEventTypeModel. Every
    /// collection starts null, so it must be assigned before enumerating.
    /// </summary>
    public class OptimizelyProjectExperimentModel
    {
        /// <summary>
        /// Gets or sets the project identifier.
        /// </summary>
        /// <value>The project identifier.</value>
        public long ProjectId { get; set; }

        /// <summary>
        /// Gets or sets the name of the project.
        /// </summary>
        /// <value>The name of the project.</value>
        public string ProjectName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="OptimizelyProjectExperimentModel"/> is selected.
        /// </summary>
        /// <value><c>true</c> if selected; otherwise, <c>false</c>.</value>
        public bool Selected { get; set; }

        /// <summary>
        /// Gets or sets the experiments.
        /// </summary>
        /// <value>The experiments.</value>
        public IList<OptimizelyExperimentModel> Experiments { get; set; }

        /// <summary>
        /// Gets or sets the pages.
        /// </summary>
        /// <value>The pages.</value>
        public IList<OptimizelyPageModel> Pages { get; set; }

        /// <summary>
        /// Gets or sets the events.
        /// </summary>
        /// <value>The events.</value>
        public IList<OptimizelyEventTypeModel> Events { get; set; }

        /// <summary>
        /// Gets or sets the audiences.
        /// </summary>
        /// <value>The audiences.</value>
        public IList<OptimizelyAudienceModel> Audiences { get; set; }
    }
}
