using System;
using System.Collections.Generic;

namespace Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Models.Optimizely
{
    public class OptimizelyVisitorGroupItemModel
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The group's criteria. This is null until assigned and may be empty.
        /// </summary>
        public List<OptimizelyVisitorGroupCriteriaItemModel> Criteria { get; set; }
    }
}
