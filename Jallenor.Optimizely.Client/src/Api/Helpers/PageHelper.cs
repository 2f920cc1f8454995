using System.Collections.Generic;
using Jallenor.Optimizely.Client.Data.Pages;

namespace Jallenor.Optimizely.Client.Api.Helpers
{
    /// <summary>
    /// Description of the PageHelper class.
    /// </summary>
    public class PageHelper
    {
        /// <summary>
        /// Gets or sets the pages.
        /// </summary>
        /// <value>The pages.</value>
        public IList<Page> Pages { get; set; }

        /// <summary>
        /// Gets or sets the link.
        /// </summary>
        /// <value>The link.</value>
        public IEnumerable<string> Link { get; set; }
    }
}
