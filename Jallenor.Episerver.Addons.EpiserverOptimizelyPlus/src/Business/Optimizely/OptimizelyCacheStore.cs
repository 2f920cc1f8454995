/*
 * Reads Optimizely projects, pages, events, experiments, experiment results and audiences for the
 * configured personal token and shapes them into view models. Each API response is cached under a
 * key built from the token and an id. Every read goes through CacheHandler.Get with a fetch
 * delegate and then passes the key to OptimizelyBusiness.SaveDdds, which records it so
 * GetInitialData can find and delete it on a forced refresh. GetInitialData is the entry point: it
 * picks one selected project and loads only that project's data for the requested tab through the
 * Process methods. Those methods share cache keys, so an events list loaded for pages is reused by
 * the events tab and by variation processing. When no integration configuration is stored, the
 * public methods return an empty list or a default model.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.Editor;
using EPiServer.ServiceLocation;
using Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Business.DynamicDataStore;
using Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Models.Optimizely;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.Hosting;
using Audience = Jallenor.Optimizely.Client.Data.Audiences.Audience;
using Event = Jallenor.Optimizely.Client.Data.Events.Event;
using Experiment = Jallenor.Optimizely.Client.Data.Experiments.Experiment;
using ExperimentResults = Jallenor.Optimizely.Client.Data.Experiments.ExperimentResults;
using Project = Jallenor.Optimizely.Client.Data.Projects.Project;

namespace Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Business.Optimizely
{
    /// <summary>
    /// Implements IOptimizelyStore on top of a cache and holds no fields. All state lives in the
    /// cache, in the key list read through CacheKeyDds and in the stored configuration.
    /// </summary>
    public class OptimizelyCacheStore :
        IOptimizelyStore
    {
        /// <summary>
        /// Builds the project list for the selected tab. The selected project is projectId when
        /// given, otherwise the first configured project id. It comes first in the result, with
        /// Selected set and its tab data loaded, and every other configured project follows with
        /// only its id and name. Example: with configured ids 111 and 222, projectId 222 and tab
        /// "events", the result is [222 selected with Events, 111 unselected].
        /// </summary>
        public List<OptimizelyProjectExperimentModel> GetInitialData(long? projectId, string tab, bool? forceRefreshCache)
        {
            // On a forced refresh, cached entries whose recorded key contains the project id text
            // are deleted before anything is read, so the Get calls below fetch them again.
            if (forceRefreshCache.HasValue && forceRefreshCache.Value)
            {
                var listKeys = CacheKeyDds.GetCacheKeysDdds();
                foreach (var key in listKeys.KeysCache)
                {
                    if (key.Contains(projectId.ToString()))
                    {
                        CacheHandler.DeleteForKey(key);
                    }
                }
                // The recorded key list is then told to drop this project's keys, since their
                // cache entries were just deleted.
                if (projectId.HasValue)
                {
                    listKeys.RemoveKeyCacheProject(projectId.Value);
                }
            }
            var result = new List<OptimizelyProjectExperimentModel>();
            var config = ConfigOptimizelyIntegrationDds.GetOptimizelyIntegrationConfiguration();
            var isSelected = true;
            if (config != null)
            {
                var personalToken = config.PersonalToken;
                var projectIdDefault = config.ListProjectId.FirstOrDefault();
                var keyProjects = string.Format("ListAllProjects_{0}", personalToken);
                // The full project list for the token is cached under one key whatever projectId
                // is. A null forceRefreshCache counts as false here and in every call below.
                var projects = CacheHandler.Get(keyProjects, () => OptimizelyBusiness.GetlAllProjectApiTotal(personalToken), false, forceRefreshCache.HasValue ? forceRefreshCache.Value : false);
                // Only projects whose id text appears in the configured ListProjectId are kept, so
                // a requested projectId outside the configuration finds no firstProject.
                projects = projects.Where(item => config.ListProjectId.Contains(item.IdOriginal.ToString())).ToList();
                OptimizelyBusiness.SaveDdds(keyProjects);
                var firstProject = projectId.HasValue ? projects.FirstOrDefault(item => item.IdOriginal == projectId.Value) : projects.FirstOrDefault(item => item.IdOriginal == Convert.ToInt64(projectIdDefault));
                if (firstProject != null)
                {
                    var projectItem = new OptimizelyProjectExperimentModel
                    {
                        Selected = true,
                        ProjectId = firstProject.IdOriginal ?? 0,
                        ProjectName = firstProject.Name
                    };
                    // The tab string chooses the one collection that gets filled. Any value other
                    // than pages, events or audiences, including null, loads experiments.
                    switch (tab)
                    {
                        case "pages":
                            projectItem.Pages = ProcessPages(firstProject.IdOriginal.Value, forceRefreshCache.HasValue ? forceRefreshCache.Value : false);
                            break;
                        case "events":
                            projectItem.Events = ProcessEvent(firstProject.IdOriginal.Value, forceRefreshCache.HasValue ? forceRefreshCache.Value : false);
                            break;
                        case "audiences":
                            projectItem.Audiences = ProcessAudiences(firstProject.IdOriginal.Value, forceRefreshCache.HasValue ? forceRefreshCache.Value : false);
                            break;
                        default:
                            projectItem.Experiments = ProcessExperiments(firstProject.IdOriginal.Value, forceRefreshCache.HasValue ? forceRefreshCache.Value : false);
                            break;
                    }
                    result.Add(projectItem);
                    // Clearing isSelected stops the loop below from selecting and loading a second
                    // project.
                    isSelected = false;
                }
                if (projects != null)
                {
                    // Using for select project change on account.
                    foreach (var project in projects)
                    {
                        // The selected project was already added, so it is skipped here to appear
                        // only once.
                        if (firstProject != null && project.IdOriginal == firstProject.IdOriginal)
                        { continue; }
                        var projectItemNew = new OptimizelyProjectExperimentModel
                        {
                            Selected = isSelected,
                            ProjectId = project.IdOriginal ?? 0,
                            ProjectName = project.Name
                        };
                        // When no firstProject matched, the first remaining project takes the
                        // selected role and gets the tab data instead; later projects carry only
                        // id and name.
                        if (isSelected)
                        {
                            switch (tab)
                            {
                                case "pages":
                                    projectItemNew.Pages = ProcessPages(project.IdOriginal.Value, forceRefreshCache.HasValue ? forceRefreshCache.Value : false);
                                    break;
                                case "events":
                                    projectItemNew.Events = ProcessEvent(project.IdOriginal.Value, forceRefreshCache.HasValue ? forceRefreshCache.Value : false);
                                    break;
                                case "audiences":
                                    projectItemNew.Audiences = ProcessAudiences(project.IdOriginal.Value, forceRefreshCache.HasValue ? forceRefreshCache.Value : false);
                                    break;
                                default:
                                    projectItemNew.Experiments = ProcessExperiments(project.IdOriginal.Value, forceRefreshCache.HasValue ? forceRefreshCache.Value : false);
                                    break;
                            }
                        }
                        isSelected = false;
                        result.Add(projectItemNew);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Loads the project's pages and events, each from its own cache key, and lets
        /// OptimizelyBusiness.ProcessPages combine the two lists.
        /// </summary>
        public List<OptimizelyPageModel> ProcessPages(long projectId, bool forceRefreshCache)
        {
            var result = new List<OptimizelyPageModel>();
            var config = ConfigOptimizelyIntegrationDds.GetOptimizelyIntegrationConfiguration();
            if (config != null)
            {
                var personalToken = config.PersonalToken;
                var keyPage = string.Format("ListAllPages_{0}_{1}", personalToken, projectId);
                var pages = CacheHandler.Get(keyPage, () => OptimizelyBusiness.GetlAllPagesApiTotal(personalToken, projectId), false, forceRefreshCache);
                OptimizelyBusiness.SaveDdds(keyPage);

                // This events key has the same format as in ProcessEvent and ProcessVariation, so
                // all three share one cached events list per token and project.
                var keyEvent = string.Format("ListAllEvents_{0}_{1}", personalToken, projectId);
                var events = CacheHandler.Get(keyEvent, () => OptimizelyBusiness.GetlAllEventsApiTotal(personalToken, projectId), false, forceRefreshCache);
                OptimizelyBusiness.SaveDdds(keyEvent);

                result = OptimizelyBusiness.ProcessPages(pages, events);
            }
            return result;
        }
        /// <summary>
        /// Returns the project's events as shaped by OptimizelyBusiness.ProcessEvent, which also
        /// receives the token and project id.
        /// </summary>
        public List<OptimizelyEventTypeModel> ProcessEvent(long projectId, bool forceRefreshCache)
        {
            var result = new List<OptimizelyEventTypeModel>();
            var config = ConfigOptimizelyIntegrationDds.GetOptimizelyIntegrationConfiguration();
            if (config != null)
            {
                var personalToken = config.PersonalToken;
                var keyEvent = string.Format("ListAllEvents_{0}_{1}", personalToken, projectId);
                var events = CacheHandler.Get(keyEvent, () => OptimizelyBusiness.GetlAllEventsApiTotal(personalToken, projectId), false, forceRefreshCache);
                OptimizelyBusiness.SaveDdds(keyEvent);

                result = OptimizelyBusiness.ProcessEvent(events, config.PersonalToken, projectId);
            }
            return result;
        }

        /// <summary>
        /// Lists the project's experiments in the order the cache returns them. Only the first is
        /// marked Selected and gets variations, so results are fetched for that one alone. Example:
        /// three experiments give three items, with Variations set on the first only.
        /// </summary>
        public List<OptimizelyExperimentModel> ProcessExperiments(long projectId, bool forceRefreshCache)
        {
            var result = new List<OptimizelyExperimentModel>();
            var isSelected = true;
            var config = ConfigOptimizelyIntegrationDds.GetOptimizelyIntegrationConfiguration();
            if (config != null)
            {
                var personalToken = config.PersonalToken;
                var keyExperiment = string.Format("ListAllExperiments_{0}_{1}", personalToken, projectId);
                var experiments = CacheHandler.Get(keyExperiment, () => OptimizelyBusiness.GetlAllExperimentApiTotal(personalToken, projectId), false, forceRefreshCache);
                OptimizelyBusiness.SaveDdds(keyExperiment);

                if (experiments != null)
                {
                    // Using for select project change on account.
                    foreach (var experiment in experiments)
                    {
                        // A missing id becomes 0 and a missing creation date an empty string.
                        // Dates are formatted as day, abbreviated month and four-digit year.
                        var experimentItem = new OptimizelyExperimentModel
                        {
                            Selected = isSelected,
                            ExperimentId = experiment.IdOriginal.HasValue ? experiment.IdOriginal.Value : 0,
                            Created = experiment.Created.HasValue ? experiment.Created.Value.ToString("dd MMM yyyy") : "",
                            ExperimentName = experiment.Name
                        };
                        if (isSelected)
                        {
                            experimentItem.Variations = ProcessVariation(experiment, personalToken, forceRefreshCache);
                        }
                        isSelected = false;
                        result.Add(experimentItem);
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Loads one experiment by id under its own cache key and fills a selected model with its
        /// variations. With no configuration, the model comes back with default values.
        /// </summary>
        public OptimizelyExperimentModel GetExperiment(long experimentId, bool forceRefreshCache)
        {
            var result = new OptimizelyExperimentModel();
            var config = ConfigOptimizelyIntegrationDds.GetOptimizelyIntegrationConfiguration();
            if (config != null)
            {
                var personalToken = config.PersonalToken;
                var keyExperiment = $"Experiment_{personalToken}_{experimentId}";
                var experiment = CacheHandler.Get(keyExperiment, () => OptimizelyBusiness.GetExperimentApi(personalToken, experimentId), false, forceRefreshCache);
                OptimizelyBusiness.SaveDdds(keyExperiment);

                result.ExperimentId = experimentId;
                result.Created = experiment.Created.HasValue ? experiment.Created.Value.ToString("dd MMM yyyy") : "";
                result.ExperimentName = experiment.Name;
                result.Selected = true;
                result.Variations = ProcessVariation(experiment, personalToken, forceRefreshCache);
            }
            return result;
        }
        /// <summary>
        /// Combines an experiment's results with its project's events through
        /// OptimizelyBusiness.ProcessVariation. experimentItem must have IdOriginal and ProjectId
        /// set, since both are read with .Value.
        /// </summary>
        private List<OptimizelyVariationModel> ProcessVariation(Experiment experimentItem, string personalToken, bool forceRefreshCache = false)
        {
            ExperimentResults experimentResults = null;
            //Results Experiment.
            var keyExperimentResult = $"ListExperimentResults_{personalToken}_{experimentItem.IdOriginal.Value}";
            // The raw cache value is read first so that a stored "nullData" marker can be told
            // apart from real results.
            var foundExp = CacheHandler.GetValue(keyExperimentResult);
            // With no cached entry or on a forced refresh, results are fetched through Get. This
            // is the only Get call in the class that passes true as its third argument.
            if (foundExp == null || forceRefreshCache)
            {
                experimentResults = CacheHandler.Get(keyExperimentResult, () => OptimizelyBusiness.GetlExperimentResultsApi(personalToken, experimentItem.IdOriginal.Value), true, forceRefreshCache);
                OptimizelyBusiness.SaveDdds(keyExperimentResult);
            }
            else if(!foundExp.ToString().Equals("nullData"))
            {
                // A cached value whose string form is "nullData" is skipped, leaving
                // experimentResults null, so variations are built without results. Any other value
                // is cast with as, which also yields null if the value has another type.
                experimentResults = foundExp as ExperimentResults;
            }
            
            // Events come from the experiment's own project and share the events cache key with
            // ProcessPages and ProcessEvent.
            var keyEvent = string.Format("ListAllEvents_{0}_{1}", personalToken, experimentItem.ProjectId.Value);
            var events = CacheHandler.Get(keyEvent, () => OptimizelyBusiness.GetlAllEventsApiTotal(personalToken, experimentItem.ProjectId.Value), false, forceRefreshCache);
            OptimizelyBusiness.SaveDdds(keyEvent);

            return OptimizelyBusiness.ProcessVariation(experimentItem, experimentResults, events);
        }

        /// <summary>
        /// Maps the project's audiences to a name plus created and modified dates. Created and
        /// LastModified are read with .Value, so each audience needs both.
        /// </summary>
        public List<OptimizelyAudienceModel> ProcessAudiences(long projectId, bool forceRefreshCache)
        {
            var listAudiences = new List<OptimizelyAudienceModel>();
            var config = ConfigOptimizelyIntegrationDds.GetOptimizelyIntegrationConfiguration();
            if (config != null)
            {
                var personalToken = config.PersonalToken;
                var keyAudience = string.Format("ListAllAudiences_{0}_{1}", personalToken, projectId);
                var foundAudi = CacheHandler.GetValue(keyAudience);
                List<Audience> audiences = null;
                // Audiences are loaded unless the cache holds the "nullData" marker for this key.
                // In that case nothing is fetched, even when forceRefreshCache is true, and an
                // empty list is returned.
                if (foundAudi == null || !foundAudi.ToString().Equals("nullData"))
                {
                    audiences = CacheHandler.Get(keyAudience, () => OptimizelyBusiness.GetlAllAudiencesApiTotal(personalToken, projectId), false, forceRefreshCache);
                    OptimizelyBusiness.SaveDdds(keyAudience);
                   
                }
                if (audiences != null)
                {
                    foreach (var audi in audiences)
                    {
                        listAudiences.Add(new OptimizelyAudienceModel
                        {
                            Created = audi.Created.Value.ToString("dd MMM yyyy"),
                            AudienceName = audi.Name,
                            Modified = audi.LastModified.Value.ToString("dd MMM yyyy")
                        });
                    }
                }
            }
            return listAudiences;
        }

        /// <summary>
        /// Returns the configured projects for a project picker: the default project (the first
        /// configured id) first, then the rest in the order the cache returns them. It never forces
        /// a refresh, so it returns whatever project list is already cached for the token.
        /// </summary>
        public List<OptimizelyProjectModel> GetListAllProjects()
        {
            var result = new List<OptimizelyProjectModel>();
            var config = ConfigOptimizelyIntegrationDds.GetOptimizelyIntegrationConfiguration();
            if (config != null)
            {
                var personalToken = config.PersonalToken;
                var projectIdDefault = config.ListProjectId.FirstOrDefault();
                var keyProjects = string.Format("ListAllProjects_{0}", personalToken);
                var projects = CacheHandler.Get(keyProjects, () => OptimizelyBusiness.GetlAllProjectApiTotal(personalToken), false, false);
                OptimizelyBusiness.SaveDdds(keyProjects);

                // The default project is looked up before the configuration filter is applied. It
                // still passes that filter, because its id comes from ListProjectId.
                var firstProject = projects.FirstOrDefault(item => item.IdOriginal == Convert.ToInt64(projectIdDefault));
                if (firstProject != null)
                {
                    var projectItem = new OptimizelyProjectModel()
                    {
                        ProjectId = firstProject.IdOriginal ?? 0,
                        ProjectName = firstProject.Name
                    };
                    result.Add(projectItem);
                }
                // The default project is removed before filtering so that it is not listed twice.
                projects = projects.Where(item => item.IdOriginal != Convert.ToInt64(projectIdDefault)).ToList();
                projects = projects.Where(item => config.ListProjectId.Contains(item.IdOriginal.ToString())).ToList();
                foreach (var project in projects)
                {
                    var projectItem = new OptimizelyProjectModel()
                    {
                        ProjectId = project.IdOriginal ?? 0,
                        ProjectName = project.Name
                    };
                    result.Add(projectItem);
                }
            }
            return result;
        }
    }
}
