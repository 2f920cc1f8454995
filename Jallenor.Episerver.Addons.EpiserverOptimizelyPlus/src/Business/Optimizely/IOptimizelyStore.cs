/*
 * Declares the read operations for Optimizely data: initial data for a project and tab, the
 * experiments, pages, events and audiences of a project, a single experiment, and the list of all
 * projects. Six of the seven members take a flag that asks for the cache to be bypassed.
 */
using Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Models.Optimizely;
using System.Collections.Generic;

namespace Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Business.Optimizely
{
    public interface IOptimizelyStore
    {
        /// <summary>
        /// Unlike the other members, the project id and refresh flag are nullable here.
        /// </summary>
        List<OptimizelyProjectExperimentModel> GetInitialData(long? projectId, string tab, bool? forceRefreshCache);
        List<OptimizelyExperimentModel> ProcessExperiments(long projectId, bool forceRefreshCache);
        List<OptimizelyPageModel> ProcessPages(long projectId, bool forceRefreshCache);
        List<OptimizelyEventTypeModel> ProcessEvent(long projectId, bool forceRefreshCache);
        List<OptimizelyAudienceModel> ProcessAudiences(long projectId, bool forceRefreshCache);
        OptimizelyExperimentModel GetExperiment(long experimentId, bool forceRefreshCache);
        List<OptimizelyProjectModel> GetListAllProjects();
    }
}
