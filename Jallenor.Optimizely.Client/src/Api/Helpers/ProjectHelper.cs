using System.Collections.Generic;
using Jallenor.Optimizely.Client.Data.Projects;

namespace Jallenor.Optimizely.Client.Api.Helpers
{
    /// <summary>
    /// Description of the ProjectHelper class.
    /// </summary>
    public class ProjectHelper
    {
        /// <summary>
        /// Gets or sets the projects.
        /// </summary>
        /// <value>The projects.</value>
        public IList<Project> Projects { get; set; }

        /// <summary>
        /// Gets or sets the link.
        /// </summary>
        /// <value>The link.</value>
        public IEnumerable<string> Link { get; set; }
    }
}
