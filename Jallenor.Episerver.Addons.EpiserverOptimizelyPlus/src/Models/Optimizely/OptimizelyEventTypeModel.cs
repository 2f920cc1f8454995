/*
 * Groups a list of events under one type label so they can be shown by type.
 */
using System;
using System.Collections.Generic;

namespace Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Models.Optimizely
{
    public class OptimizelyEventTypeModel
    {
        public string Type { get; set; }
        public List<OptimizelyEventModel> ListEvents { get; set; }
    }
}
