using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Jallenor.Optimizely.Client.Api.Helpers
{
    /// <summary>
    /// Description of the JArrayHelper class.
    /// </summary>
    public class JArrayHelper
    {
        /// <summary>
        /// Gets or sets the JArray.
        /// </summary>
        /// <value>The json.</value>
        public JArray JArray { get; set; }

        /// <summary>
        /// Gets or sets the link.
        /// </summary>
        /// <value>The link.</value>
        public IEnumerable<string> Link { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="JArrayHelper"/> class.
        /// </summary>
        public JArrayHelper()
        {
            // Both properties start as null, so a consumer must handle a missing array or link.
            JArray = null;
            Link = null;
        }
    }
}
