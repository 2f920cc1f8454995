using System.Collections.Generic;
using Jallenor.Optimizely.Client.Data.Events;

namespace Jallenor.Optimizely.Client.Api.Helpers
{
    /// <summary>
    /// Description of the EventHelper class.
    /// </summary>
    public class EventHelper
    {
        /// <summary>
        /// Gets or sets the events.
        /// </summary>
        /// <value>The events.</value>
        public IList<Event> Events { get; set; }

        /// <summary>
        /// Gets or sets the link.
        /// </summary>
        /// <value>The link.</value>
        public IEnumerable<string> Link { get; set; }
    }
}
