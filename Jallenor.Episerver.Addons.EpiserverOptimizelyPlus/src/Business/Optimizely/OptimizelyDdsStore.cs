/*
 * Serves experiment, page, event and audience data for configured projects from one stored cache
 * object, and can refresh parts of that cache from the remote API first. Each public method loads
 * the stored object, or a new empty one when none is stored, and reads the integration
 * configuration. When a refresh is requested and both the configuration and the cached project are
 * found, it replaces the matching lists through OptimizelyBusiness, saves, and then maps cached
 * entries to view models. GetInitialData can refresh a whole project, then fills only the selected
 * project's tab by calling the Process methods with refresh off; ProcessVariation can refresh a
 * project's events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Business.DynamicDataStore;
using Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Models.Optimizely;
using Jallenor.Optimizely.Client.Data.Experiments;
using Jallenor.Optimizely.Client.Data.Projects;

namespace Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Business.Optimizely
{
    /// <summary>
    /// Keeps no fields: every call reloads the stored object, so state passes between methods only
    /// through what each refresh saves.
    /// </summary>
    public class OptimizelyDdsStore : IOptimizelyStore
    {
        /// <summary>
        /// Finds one experiment by id across every cached project and returns a model with no
        /// fields set when it is not cached. A refresh only overwrites an experiment that is
        /// already cached; one missing from the cache is not added, so the result stays empty.
        /// </summary>
        public OptimizelyExperimentModel GetExperiment(long experimentId, bool forceRefreshCache)
        {
            var model = new OptimizelyExperimentModel
            {
            };

            OptimizelyExperimentHelper resultItem = null;
            OptimizelyProjectHelper optimizelyProjectHelper = null;
            // A missing store is replaced by a new instance so there is an object to read; it is
            // persisted only if a refresh path calls Save.
            var optimizelyDataDds = OptimizelyDataDds.GetOptimizelyDataDds() ?? new OptimizelyDataDds();
            var config = ConfigOptimizelyIntegrationDds.GetOptimizelyIntegrationConfiguration();

            // Refreshing needs the configuration for its token; without it the cached data is used
            // unchanged.
            if (forceRefreshCache && config != null)
            {
                var personalToken = config.PersonalToken;
                var itemExperiment = OptimizelyBusiness.GetExperimentApi(personalToken, experimentId);

                // The experiment is looked up inside the project it reports it belongs to. The
                // refreshed experiment and results are written into the existing cache entry, if
                // there is one, and the search below then reads them back from the cache.
                var optimizelyProjectHelperTmp = optimizelyDataDds.ProjectData.FirstOrDefault(item => item.ProjectId == itemExperiment.ProjectId);
                // The fetched experiment's IdOriginal is matched against the cached ExperimentId
                // inside the project the fetched experiment reports.
                var experimentItemTmp = optimizelyProjectHelperTmp?.ExperimentsHelper.FirstOrDefault(item =>  item.ExperimentId == itemExperiment.IdOriginal);
                if (experimentItemTmp != null)
                {
                    experimentItemTmp.Experiment = itemExperiment;
                    var experimentResults = OptimizelyBusiness.GetlExperimentResultsApi(config.PersonalToken,
                    itemExperiment.IdOriginal.Value);
                    experimentItemTmp.ExperimentResults = experimentResults;
                    // Saves the updated entry; the search below reads the same in-memory object,
                    // so it sees the new experiment and results either way.
                    optimizelyDataDds.Save(false);
                }
            }

            // Projects are searched in stored order and the break keeps the first project holding
            // the id; that project's events are the ones used for the variations.
            foreach (var optimizelyProjectHelperItem in optimizelyDataDds.ProjectData)
            {
                resultItem = optimizelyProjectHelperItem.ExperimentsHelper.FirstOrDefault(item => item.ExperimentId == experimentId);

                if (resultItem != null)
                {
                    optimizelyProjectHelper = optimizelyProjectHelperItem;
                    break;
                }
            }

            if (resultItem != null)
            {
                model.ExperimentId = experimentId;
                // Formats as day, abbreviated month name in the current culture, and four-digit
                // year; an experiment with no Created value gets an empty string.
                model.Created = resultItem.Experiment.Created.HasValue ? resultItem.Experiment.Created.Value.ToString("dd MMM yyyy") : "";
                model.ExperimentName = resultItem.Experiment.Name;
                model.Selected = true;
                // Passing forceRefreshCache on means a refresh here also reloads that project's
                // event list.
                model.Variations = ProcessVariation(optimizelyProjectHelper, resultItem, optimizelyDataDds, forceRefreshCache);
            }

            return model;
        }

        /// <summary>
        /// Callers pass the project that contains experimentItem, which both callers hold whenever
        /// they reach this call. With a refresh, the project's full event list is fetched and saved
        /// first; the experiment, its results and the project's events are then combined by
        /// OptimizelyBusiness.ProcessVariation.
        /// </summary>
        private List<OptimizelyVariationModel> ProcessVariation(OptimizelyProjectHelper optimizelyProjectHelper, OptimizelyExperimentHelper experimentItem, OptimizelyDataDds optimizelyDataDds, bool forceRefreshCache = false)
        {
            var config = ConfigOptimizelyIntegrationDds.GetOptimizelyIntegrationConfiguration();

            if (forceRefreshCache && config != null && optimizelyProjectHelper != null)
            {
                var personalToken = config.PersonalToken;
                optimizelyProjectHelper.Events = OptimizelyBusiness.GetlAllEventsApiTotal(personalToken, optimizelyProjectHelper.ProjectId);

                optimizelyDataDds.Save(false);
            }

            var events = optimizelyProjectHelper.Events;

            return OptimizelyBusiness.ProcessVariation(experimentItem.Experiment, experimentItem.ExperimentResults, events);
        }

        /// <summary>
        /// Builds one model per configured, cached project, with only one of them marked Selected
        /// and filled with data for the requested tab.
        /// </summary>
        public List<OptimizelyProjectExperimentModel> GetInitialData(long? projectId, string tab, bool? forceRefreshCache)
        {
            var optimizelyDataDds = OptimizelyDataDds.GetOptimizelyDataDds() ?? new OptimizelyDataDds();
            var manageProjects = new List<OptimizelyProjectExperimentModel>();
            // Until the stored data reports the Finished state, callers get an empty list and no
            // refresh runs.
            if (optimizelyDataDds.OptimizelyDataStateActionEnum != OptimizelyDataStateAction.Finished) return manageProjects;

            var projectItemInformation = optimizelyDataDds.ProjectData.FirstOrDefault(item => item.ProjectId == projectId);
            var config = ConfigOptimizelyIntegrationDds.GetOptimizelyIntegrationConfiguration();

            // A full refresh runs only for a requested project that is already cached; an unknown
            // or null projectId matches no entry, so nothing is fetched.
            if (forceRefreshCache != null && forceRefreshCache.Value && projectItemInformation != null && config != null)
            {
                // Experiments
                var experiments = OptimizelyBusiness.GetlAllExperimentApiTotal(config.PersonalToken, projectId.Value);
                // The list is rebuilt rather than merged, so experiments gone from the API drop
                // out; each experiment costs one extra results request.
                projectItemInformation.ExperimentsHelper = new List<OptimizelyExperimentHelper>();
                foreach (var experiment in experiments)
                {
                    var experimentResults = OptimizelyBusiness.GetlExperimentResultsApi(config.PersonalToken, experiment.IdOriginal.Value);
                    var experimentItem = new OptimizelyExperimentHelper
                    {
                        ExperimentId = experiment.IdOriginal.Value,
                        Experiment = experiment,
                        ExperimentResults = experimentResults
                    };
                    projectItemInformation.ExperimentsHelper.Add(experimentItem);
                }

                // Pages
                projectItemInformation.Pages = OptimizelyBusiness.GetlAllPagesApiTotal(config.PersonalToken, projectId.Value);

                // Event Type
                projectItemInformation.Events = OptimizelyBusiness.GetlAllEventsApiTotal(config.PersonalToken, projectId.Value);

                // Audiences
                projectItemInformation.Audiences = OptimizelyBusiness.GetlAllAudiencesApiTotal(config.PersonalToken, projectId.Value);

                // List all Projects
                var listAllProjects = OptimizelyBusiness.GetlAllProjectApiTotal(config.PersonalToken).Where(item => config.ListProjectId.Contains(item.IdOriginal.ToString())).ToList();
                // Configured projects not yet cached are built in full by ProcessEachProject;
                // cached ones are skipped, so only the requested project's data is refreshed.
                // Configured ids are strings, so they are compared with IdOriginal.ToString().
                var projectHelpers = optimizelyDataDds.ProjectData;
                foreach (var itemProject in listAllProjects)
                {
                    if (projectHelpers.FirstOrDefault(item => item.ProjectId == itemProject.IdOriginal.Value) != null)
                    {
                        continue;
                    }

                    var optimizelyItemInformation = OptimizelyBusiness.ProcessEachProject(config.PersonalToken, itemProject);
                    optimizelyDataDds.ProjectData.Add(optimizelyItemInformation);
                }

                // ToList takes a copy first, so removing entries does not change the collection
                // being enumerated; this drops cached projects that are no longer configured.
                foreach (var item in optimizelyDataDds.ProjectData.Where(item => !config.ListProjectId.Contains(item.ProjectId.ToString())).ToList())
                {
                    optimizelyDataDds.ProjectData.Remove(item);
                }


                optimizelyDataDds.Save(false);
            }

            // Process information
            var isSelected = true;
            // With no configuration there is no list of configured ids, and the result stays
            // empty.
            if (config != null)
            {
                var personalToken = config.PersonalToken;
                // The first configured id is the default selection when no projectId is given.
                var projectIdDefault = config.ListProjectId.FirstOrDefault();
                var projectHelper = optimizelyDataDds.ProjectData;
                // Filtering keeps the stored order of projects, not the order of the configured
                // ids.
                projectHelper = projectHelper.Where(item => config.ListProjectId.Contains(item.ProjectId.ToString())).ToList();

                OptimizelyProjectHelper projectSelect = null;
                if (projectId != null)
                {
                    projectSelect = projectHelper.FirstOrDefault(item => item.ProjectId == projectId.Value);
                }
                else
                {
                    // Convert.ToInt64 turns a null id, as with an empty configured list, into 0,
                    // and throws FormatException for text that is not a number.
                    projectSelect = projectHelper.FirstOrDefault(item => item.ProjectId == Convert.ToInt64(projectIdDefault));
                }

                // The chosen project is added first, so it leads the list ahead of the other
                // projects.
                if (projectSelect != null)
                {
                    var projectExperiment = new OptimizelyProjectExperimentModel
                    {
                        Selected = true,
                        ProjectId = projectSelect.ProjectId,
                        ProjectName = projectSelect.Project.Name
                    };
                    // Only "pages", "events" and "audiences" are matched; any other value, null
                    // included, loads experiments. Refresh is off because any refresh has already
                    // been saved above.
                    switch (tab)
                    {
                        case "pages":
                            projectExperiment.Pages = ProcessPages(projectSelect.ProjectId, false);
                            break;
                        case "events":
                            projectExperiment.Events = ProcessEvent(projectSelect.ProjectId, false);
                            break;
                        case "audiences":
                            projectExperiment.Audiences = ProcessAudiences(projectSelect.ProjectId, false);
                            break;
                        default:
                            projectExperiment.Experiments = ProcessExperiments(projectSelect.ProjectId, false);
                            break;
                    }
                    manageProjects.Add(projectExperiment);
                    // Clearing the flag keeps every later project unselected and without tab data.
                    isSelected = false;
                }

                if (projectHelper != null)
                {
                    foreach (var itemProjectInformation in projectHelper)
                    {
                        // && binds tighter than ||, so this reads (a project was chosen and this
                        // is another one) or no project was chosen; only the chosen project is
                        // skipped, since it is already in the list.
                        if (projectSelect != null && itemProjectInformation.ProjectId != projectSelect.ProjectId ||
                            projectSelect == null)
                        {
                            var manageProject = new OptimizelyProjectExperimentModel
                            {
                                Selected = isSelected,
                                ProjectId = itemProjectInformation.ProjectId,
                                ProjectName = itemProjectInformation.Project.Name
                            };

                            // Reached with isSelected still true only when no project was chosen.
                            // For example, with ids "11" and "22" configured and projectId 33,
                            // project 11 (if stored first) becomes Selected with tab data and 22
                            // is listed without it.
                            if (isSelected)
                            {
                                switch (tab)
                                {
                                    case "pages":
                                        manageProject.Pages = ProcessPages(itemProjectInformation.ProjectId, false);
                                        break;
                                    case "events":
                                        manageProject.Events = ProcessEvent(itemProjectInformation.ProjectId, false);
                                        break;
                                    case "audiences":
                                        manageProject.Audiences = ProcessAudiences(itemProjectInformation.ProjectId, false);
                                        break;
                                    default:
                                        manageProject.Experiments = ProcessExperiments(itemProjectInformation.ProjectId, false);
                                        break;
                                }
                            }

                            isSelected = false;
                            manageProjects.Add(manageProject);
                        }
                    }
                }
            }

            return manageProjects;
        }

        /// <summary>
        /// Lists configured, cached projects with the default project first; it neither refreshes
        /// nor checks the data state.
        /// </summary>
        public List<OptimizelyProjectModel> GetListAllProjects()
        {
            var result = new List<OptimizelyProjectModel>();
            var optimizelyDataDds = OptimizelyDataDds.GetOptimizelyDataDds() ?? new OptimizelyDataDds();
            var config = ConfigOptimizelyIntegrationDds.GetOptimizelyIntegrationConfiguration();
            if (config == null) return result;

            var projectIdDefault = config.ListProjectId.FirstOrDefault();
            var projectHelper = optimizelyDataDds.ProjectData;

            // The default is looked up before the configured-id filter, so it is listed whenever
            // it is cached.
            var projectSelect = optimizelyDataDds.ProjectData.FirstOrDefault(item => item.ProjectId == Convert.ToInt64(projectIdDefault));
            if (projectSelect != null)
            {
                var projectExperiment = new OptimizelyProjectModel
                {
                    ProjectId = projectSelect.ProjectId,
                    ProjectName = projectSelect.Project.Name
                };
                result.Add(projectExperiment);
            }

            // The default project is excluded here so it is not listed twice.
            projectHelper = projectHelper.Where(item => item.ProjectId != Convert.ToInt64(projectIdDefault)).ToList();
            projectHelper = projectHelper.Where(item => config.ListProjectId.Contains(item.ProjectId.ToString())).ToList();
            foreach (var itemProjectInformation in projectHelper)
            {
                var manageProject = new OptimizelyProjectModel
                {
                    ProjectId = itemProjectInformation.ProjectId,
                    ProjectName = itemProjectInformation.Project.Name
                };
                result.Add(manageProject);
            }
            
            return result;
        }

        /// <summary>
        /// Returns audiences only when both the cached project and the configuration are found;
        /// otherwise the list is empty.
        /// </summary>
        public List<OptimizelyAudienceModel> ProcessAudiences(long projectId, bool forceRefreshCache)
        {
            var resultModels = new List<OptimizelyAudienceModel>();
            var optimizelyDataDds = OptimizelyDataDds.GetOptimizelyDataDds() ?? new OptimizelyDataDds();

            var projectResultItem =
                optimizelyDataDds.ProjectData.FirstOrDefault(item => item.ProjectId == projectId);

            var config = ConfigOptimizelyIntegrationDds.GetOptimizelyIntegrationConfiguration();

            // A refresh replaces just this project's audience list and saves it before the models
            // are built.
            if (forceRefreshCache && config != null && projectResultItem != null)
            {
                var personalToken = config.PersonalToken;
                projectResultItem.Audiences = OptimizelyBusiness.GetlAllAudiencesApiTotal(personalToken, projectId);

                optimizelyDataDds.Save(false);
            }

            if (projectResultItem != null && config != null)
            {
                foreach (var item in projectResultItem.Audiences)
                {
                    resultModels.Add(new OptimizelyAudienceModel
                    {
                        Created = item.Created.Value.ToString("dd MMM yyyy"),
                        AudienceName = item.Name,
                        Modified = item.LastModified.Value.ToString("dd MMM yyyy")
                    });
                }
            }

            return resultModels;
        }

        /// <summary>
        /// Conversion is done by OptimizelyBusiness.ProcessEvent, which also receives the token and
        /// project id; a project that is not cached yields an empty list.
        /// </summary>
        public List<OptimizelyEventTypeModel> ProcessEvent(long projectId, bool forceRefreshCache)
        {
            var model = new List<OptimizelyEventTypeModel>();
            var optimizelyDataDds = OptimizelyDataDds.GetOptimizelyDataDds() ?? new OptimizelyDataDds();

            var projectResultItem =
                optimizelyDataDds.ProjectData.FirstOrDefault(item => item.ProjectId == projectId);

            var config = ConfigOptimizelyIntegrationDds.GetOptimizelyIntegrationConfiguration();

            // A refresh replaces just this project's event list and saves it before conversion.
            if (forceRefreshCache && config != null && projectResultItem != null)
            {
                var personalToken = config.PersonalToken;
                projectResultItem.Events = OptimizelyBusiness.GetlAllEventsApiTotal(personalToken, projectId);

                optimizelyDataDds.Save(false);
            }

            if (projectResultItem != null)
            {
                model = OptimizelyBusiness.ProcessEvent(projectResultItem.Events, config.PersonalToken, projectId);
            }

            return model;
        }

        /// <summary>
        /// Marks only the first cached experiment as Selected and computes variations for that one
        /// alone; the rest carry just id, date and name.
        /// </summary>
        public List<OptimizelyExperimentModel> ProcessExperiments(long projectId, bool forceRefreshCache)
        {
            var models = new List<OptimizelyExperimentModel>();
            var optimizelyDataDds = OptimizelyDataDds.GetOptimizelyDataDds() ?? new OptimizelyDataDds();

            var isSelected = true;
            var projectResultItem = optimizelyDataDds.ProjectData.FirstOrDefault(item => item.ProjectId == projectId);
            var config = ConfigOptimizelyIntegrationDds.GetOptimizelyIntegrationConfiguration();

            if (forceRefreshCache && config != null && projectResultItem != null)
            {
                var personalToken = config.PersonalToken;
                var experiments = OptimizelyBusiness.GetlAllExperimentApiTotal(personalToken, projectId);
                // The list is rebuilt as in GetInitialData, with one results request per
                // experiment, and saved before the models are built.
                projectResultItem.ExperimentsHelper = new List<OptimizelyExperimentHelper>();
                foreach (var experiment in experiments)
                {
                    var experimentResults = OptimizelyBusiness.GetlExperimentResultsApi(personalToken, experiment.IdOriginal.Value);
                    var experimentItem = new OptimizelyExperimentHelper
                    {
                        ExperimentId = experiment.IdOriginal.Value,
                        Experiment = experiment,
                        ExperimentResults = experimentResults
                    };
                    projectResultItem.ExperimentsHelper.Add(experimentItem);
                }

                optimizelyDataDds.Save(false);
            }

            if (projectResultItem != null && config != null)
            {
                var items = projectResultItem.ExperimentsHelper;

                // A project with no experiment list yields an empty result.
                if (items != null)
                {
                    foreach (var experimentItem in items)
                    {
                        var model = new OptimizelyExperimentModel
                        {
                            Selected = isSelected,
                            ExperimentId = experimentItem.ExperimentId,
                            Created = experimentItem.Experiment.Created.HasValue ? experimentItem.Experiment.Created.Value.ToString("dd MMM yyyy") : "",
                            ExperimentName = experimentItem.Experiment.Name
                        };
                        if (isSelected)
                        {
                            // Passing forceRefreshCache on means a refresh here also reloads the
                            // project's events inside ProcessVariation.
                            model.Variations = ProcessVariation(projectResultItem, experimentItem, optimizelyDataDds, forceRefreshCache);
                        }
                        isSelected = false;
                        models.Add(model);
                    }
                }
            }

            return models;
        }

        /// <summary>
        /// A refresh replaces only the page list; the events handed to
        /// OptimizelyBusiness.ProcessPages come from the cache as they are.
        /// </summary>
        public List<OptimizelyPageModel> ProcessPages(long projectId, bool forceRefreshCache)
        {
            var models = new List<OptimizelyPageModel>();
            var optimizelyDataDds = OptimizelyDataDds.GetOptimizelyDataDds() ?? new OptimizelyDataDds();

            var projectResultItem = optimizelyDataDds.ProjectData.FirstOrDefault(item => item.ProjectId == projectId);
            var config = ConfigOptimizelyIntegrationDds.GetOptimizelyIntegrationConfiguration();

            if (forceRefreshCache && config != null && projectResultItem != null)
            {
                var personalToken = config.PersonalToken;
                projectResultItem.Pages = OptimizelyBusiness.GetlAllPagesApiTotal(personalToken, projectId);

                optimizelyDataDds.Save(false);
            }

            if (projectResultItem != null)
            {
                var pages = projectResultItem.Pages;
                var events = projectResultItem.Events;
                models = OptimizelyBusiness.ProcessPages(pages, events);
            }

            return models;
        }
    }
}
