using System.Collections.Generic;
using Jallenor.Optimizely.Client.Data.Audiences;

namespace Jallenor.Optimizely.Client.Api.Helpers
{
    /// <summary>
    /// Description of the AudienceHelper class.
    /// </summary>
    public class AudienceHelper
    {
        /// <summary>
        /// Gets or sets the audiences.
        /// </summary>
        /// <value>The audiences.</value>
        public IList<Audience> Audiences { get; set; }

        /// <summary>
        /// Gets or sets the link.
        /// </summary>
        /// <value>The link.</value>
        public IEnumerable<string> Link { get; set; }
    }
}
