/*
 * Connects Episerver visitor groups and license checks with the Optimizely API client classes. It
 * turns visitor groups into Optimizely audience conditions, fetches projects, experiments,
 * results, pages, events and audiences page by page, and shapes them into view models.
 * ExecuteProcessJob is the entry for the sync: it reads the stored integration configuration, runs
 * ProcessEachProject for each selected active project and writes the combined result to the
 * dynamic data store marked as finished. The Process methods then turn that stored data into
 * display models, and SaveAudience pushes one visitor group as a new or updated audience. Every
 * list fetch asks for 100 items first and then the further pages whose count GetTotalPages parses
 * from the first Link entry.
 */
using EPiServer.Logging;
using EPiServer.Personalization.VisitorGroups;
using EPiServer.Personalization.VisitorGroups.Criteria;
using EPiServer.ServiceLocation;
using Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Business.DynamicDataStore;
using Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Models.Optimizely;
using Jallenor.Licensing.Client;
using Jallenor.Optimizely.Client.Api;
using Jallenor.Optimizely.Client.Api.Helpers;
using Jallenor.Optimizely.Client.Data.Audiences;
using Jallenor.Optimizely.Client.Data.Events;
using Jallenor.Optimizely.Client.Data.Experiments;
using Jallenor.Optimizely.Client.Data.Pages;
using Jallenor.Optimizely.Client.Data.Projects;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Business
{
    /// <summary>
    /// Class that contains the logic of the Jallenor.Episerver.Addons.EpiserverOptimizelyPlus
    /// </summary>
    public class OptimizelyBusiness
    {
        private readonly ILogger _log = LogManager.GetLogger();

        /// <summary>
        /// Method to get the Error License Message from Input
        /// </summary>
        /// <param name="messageInput">code of message to get</param>
        /// <returns>Message with the specific error</returns>
        public static string GetMessageErrorLicense(string messageInput)
        {
            string result;
            // A null or unknown code falls to the default branch and gets the same text as
            // NotActivated.
            switch (messageInput)
            {
                case "AssemblyNotValid":
                    result = "It looks like you do not have a valid license for this product";
                    break;
                case "Error":
                    result = "There has been an error with your product licensing";
                    break;
                case "Expired":
                    result = "It looks like your license has expired";
                    break;
                case "NotActivated":
                    result = "It looks like you have not activated your product yet";
                    break;
                case "VersionNotValid":
                    result = "It looks like your license is not valid for this version of the product";
                    break;
                default:
                    result = "It looks like you have not activated your product yet";
                    break;
            }
            return result;
        }

        /// <summary>
        /// Method that Validate the Status of the License
        /// </summary>
        public static void ValidateStatusLicense()
        {
            var licenseManager = LicenseManager.GetLicenseManager();

            var licenseStatus = licenseManager.GetLicenseStatus();
            // Any status other than Valid stops the caller with an exception. Its message is the
            // status's ToString text and its Source is set to the licensing client's name, so a
            // catcher can tell license failures apart from other errors.
            if (licenseStatus != LicenseStatus.Valid)
            {
                throw new Exception(licenseStatus.ToString())
                {
                    Source = "Jallenor.Licensing.Client"
                };
            }
        }

        /// <summary>
        /// Method to get the Message of License Error
        /// </summary>
        /// <param name="messageInput">Input Message</param>
        /// <param name="msgErrorLicence">Output Message</param>
        /// <param name="buttonName">Output Button name</param>
        /// <param name="url">Output Url to direct</param>
        public static void GetMessageErrorLicense(string messageInput, out string msgErrorLicence, out string buttonName, out string url)
        {
            // Unlike the single-argument overload, AssemblyNotValid and NotActivated share one
            // message here, and each code also picks a button label and a target address. Every
            // branch sets all three out values, as C# requires before the method returns.
            switch (messageInput)
            {
                case "AssemblyNotValid":
                case "NotActivated":
                    msgErrorLicence = "It looks like you do not have a valid license for this product";
                    buttonName = "Activate";
                    url = "http://www.vendor.example/add-ons/episerver-optimizely-plus";
                    break;

                case "Error":
                    msgErrorLicence = "There has been an error with your product licensing";
                    buttonName = "Contact us";
                    url = "http://www.vendor.example/contact";
                    break;

                case "Expired":
                    msgErrorLicence = "It looks like your license has expired";
                    buttonName = "Renew";
                    url = "http://www.vendor.example/add-ons/episerver-optimizely-plus-license-renewal";
                    break;

                case "VersionNotValid":
                    msgErrorLicence = "It looks like your license is not valid for this version of the product";
                    buttonName = "Activate";
                    url = "http://www.vendor.example/add-ons/episerver-optimizely-plus";
                    break;

                default:
                    msgErrorLicence = "It looks like you have not activated your product yet";
                    buttonName = "Activate";
                    url = "http://www.vendor.example/add-ons/episerver-optimizely-plus";
                    break;
            }
        }

        /// <summary>
        /// Turns one visitor group into an audience condition string, a JSON array of nested and/or
        /// lists built by string concatenation, so each bracket opened in one step must be closed
        /// in another. When a configuration is given and a condition was built, it updates an
        /// existing audience (result is 1 and audienceId is set) or creates a new one in projectId.
        /// With result equal to 1 but no audienceId, nothing is sent.
        /// </summary>
        public static void SaveAudience(long projectId, VisitorGroup visitorGroupFound, ConfigOptimizelyIntegrationDds config, int? result = null, long? audienceId = null)
        {
            var saveAudience = false;
            var criteria = "";
            // Native conditions are built only when every criterion is a TimeOfDayModel, compared
            // by type name, and the operator is And or Or. Any other criterion or operator takes
            // the script-based branch below. An empty criteria list also passes this test, but it
            // adds no condition, so saveAudience stays false and nothing is saved.
            if (visitorGroupFound.Criteria.FirstOrDefault(item => item.Model.GetType().Name != "TimeOfDayModel") == null &&
                (visitorGroupFound.CriteriaOperator == CriteriaOperator.And ||
                 visitorGroupFound.CriteriaOperator == CriteriaOperator.Or))
            {
                // Opens the outer and-list and its inner array. The closing brackets come after
                // the loop and depend on the operator.
                criteria = "[\"and\",[";
                var firstTime = true;
                foreach (var item in visitorGroupFound.Criteria)
                {
                    if (item.Model is TimeOfDayModel)
                    {
                        // SetCriteriaBefore writes the separator and, for And, opens a group per
                        // criterion, which SetCriteriaAfter closes. For two criteria A and B, And
                        // gives ["and",["or",["or",{A}]],["or",["or",{B}]]] and Or gives
                        // ["and",["or",["or",{A}],["or",{B}]]].
                        criteria = SetCriteriaBefore(criteria, visitorGroupFound, firstTime);
                        // With both times and two days set, the value reads
                        // "09:00_17:00_monday,friday"; a time not set leaves its place empty.
                        criteria += "[\"or\",{\"type\": \"time_and_day\", \"value\":\"";
                        var dateCriteria = (TimeOfDayModel)item.Model;
                        if (dateCriteria.StartTime.HasValue)
                        {
                            criteria += dateCriteria.StartTime.Value.ToString("HH:mm");
                        }

                        criteria += "_";
                        if (dateCriteria.EndTime.HasValue)
                        {
                            criteria += dateCriteria.EndTime.Value.ToString("HH:mm");
                        }

                        criteria += "_";

                        // With no day ticked, the value ends with an empty part after the second
                        // underscore.
                        var daysCriteria = GetDaysCriteria(dateCriteria);

                        criteria += daysCriteria + "\"}]";

                        criteria = SetCriteriaAfter(criteria, visitorGroupFound);

                        saveAudience = true;
                    }

                    // This is set after every criterion, so only the first one skips the leading
                    // comma or new group.
                    firstTime = false;
                }

                // For And, each group was already closed by SetCriteriaAfter, so one bracket
                // closes the outer list. For Or, the shared inner array and the outer list are
                // both still open, which takes two brackets.
                if (visitorGroupFound.CriteriaOperator == CriteriaOperator.And)
                {
                    criteria += "]";
                }
                else if (visitorGroupFound.CriteriaOperator == CriteriaOperator.Or)
                {
                    criteria += "]]";
                }
            }
            else
            {
                // Fallback for any other criteria or operator. The audience holds a single code
                // condition whose script calls executeCustomFunctionServer with the visitor
                // group's Id and returns its result, giving ["and",["or",["or",{code}]]].
                criteria = "[\"and\",[";
                criteria += "\"or\",";
                criteria += "[\"or\", {\"type\": \"code\", \"value\": \"function mainOptimizely() {var result=executeCustomFunctionServer('" + visitorGroupFound.Id + "');return result;}mainOptimizely();\"}]";

                criteria += "]]";
                saveAudience = true;
            }

            // Nothing reaches the API without a configuration or when no condition was built.
            if (config != null && saveAudience)
            {
                var audienceApi = new AudienceApi(null, config.PersonalToken);
                // Update path: the stored audience is read first, so it is sent back as read with
                // only Conditions and Description replaced.
                if (result != null && result.Value == 1)
                {
                    if (audienceId != null)
                    {
                        var audienceUpdate = audienceApi.ReadAudience(audienceId.Value);
                        audienceUpdate.Conditions = criteria;
                        audienceUpdate.Description = visitorGroupFound.Notes;

                        audienceApi.UpdateAudience(audienceId.Value, audienceUpdate);
                    }
                }
                else
                {
                    var audienceCreate = new Audience();
                    audienceCreate.ProjectId = projectId;
                    audienceCreate.Conditions = criteria;
                    audienceCreate.Description = visitorGroupFound.Notes;
                    audienceCreate.IsClassic = false;
                    audienceCreate.Segmentation = false;

                    // Names are checked against audiences in every state, archived ones included,
                    // because this fetch does not filter on Archived. A clash gets a numbered
                    // suffix from GetAudienceName.
                    var listAudiences = GetlAllAudiencesAllStatesApiTotal(config.PersonalToken, projectId);
                    if (listAudiences != null)
                    {
                        if (listAudiences.FirstOrDefault(item => item.Name == visitorGroupFound.Name) == null)
                        {
                            audienceCreate.Name = visitorGroupFound.Name;
                        }
                        else
                        {
                            // If "Office hours" and "Office hours_0" both exist, the new audience
                            // is named "Office hours_1".
                            audienceCreate.Name = GetAudienceName(listAudiences, visitorGroupFound.Name, 0);
                        }
                    }
                    else
                    {
                        audienceCreate.Name = visitorGroupFound.Name;
                    }

                    audienceApi.CreateAudience(audienceCreate);
                }
            }
        }

        /// <summary>
        /// Builds the day part of a time_and_day value: the ticked days in Monday-to-Sunday order,
        /// joined by commas. Tuesday, Saturday and Sunday give "tuesday,saturday,sunday", and no
        /// ticked day gives an empty string.
        /// </summary>
        private static string GetDaysCriteria(TimeOfDayModel model)
        {
            var daysCriteria = "";

            if (model.Monday)
            {
                daysCriteria = string.IsNullOrEmpty(daysCriteria) ? "monday" : string.Format("{0},monday", daysCriteria);
            }

            if (model.Tuesday)
            {
                daysCriteria = string.IsNullOrEmpty(daysCriteria) ? "tuesday" : string.Format("{0},tuesday", daysCriteria);
            }

            if (model.Wednesday)
            {
                daysCriteria = string.IsNullOrEmpty(daysCriteria) ? "wednesday" : string.Format("{0},wednesday", daysCriteria);
            }

            if (model.Thursday)
            {
                daysCriteria = string.IsNullOrEmpty(daysCriteria) ? "thursday" : string.Format("{0},thursday", daysCriteria);
            }

            if (model.Friday)
            {
                daysCriteria = string.IsNullOrEmpty(daysCriteria) ? "friday" : string.Format("{0},friday", daysCriteria);
            }

            if (model.Saturday)
            {
                daysCriteria = string.IsNullOrEmpty(daysCriteria) ? "saturday" : string.Format("{0},saturday", daysCriteria);
            }

            if (model.Sunday)
            {
                daysCriteria = string.IsNullOrEmpty(daysCriteria) ? "sunday" : string.Format("{0},sunday", daysCriteria);
            }

            return daysCriteria;
        }

        /// <summary>
        /// Tries inputName_0, inputName_1 and so on, recursing until a name not in listAudiences is
        /// found. The suffix starts at 0 even though the plain name is taken, and the recursion
        /// depth grows with the number of taken suffixes.
        /// </summary>
        private static string GetAudienceName(IList<Audience> listAudiences, string inputName, int index)
        {
            if (listAudiences.FirstOrDefault(item => item.Name == string.Format("{0}_{1}", inputName, index)) != null)
            {
                return GetAudienceName(listAudiences, inputName, index + 1);
            }

            return string.Format("{0}_{1}", inputName, index);
        }

        /// <summary>
        /// Writes what precedes one time criterion. With And, the first criterion reuses the array
        /// opened by SaveAudience and later ones open a new ["or", group. With Or, all criteria
        /// share that one array and are only separated by commas. Any other operator adds nothing,
        /// though SaveAudience calls this only for And or Or.
        /// </summary>
        private static string SetCriteriaBefore(string criteria, VisitorGroup visitorGroupFound, bool firstTime)
        {
            if (visitorGroupFound.CriteriaOperator == CriteriaOperator.And)
            {
                if (firstTime)
                {
                    criteria += "\"or\",";
                }
                else
                {
                    criteria += ",[\"or\",";
                }
            }
            else if (visitorGroupFound.CriteriaOperator == CriteriaOperator.Or)
            {
                if (firstTime)
                {
                    criteria += "\"or\",";
                }
                else
                {
                    criteria += ",";
                }
            }

            return criteria;
        }

        /// <summary>
        /// Closes the per-criterion group that SetCriteriaBefore opens for And. With Or, the
        /// criteria share one array that SaveAudience closes after its loop.
        /// </summary>
        private static string SetCriteriaAfter(string criteria, VisitorGroup visitorGroupFound)
        {
            if (visitorGroupFound.CriteriaOperator == CriteriaOperator.And)
            {
                criteria += "]";
            }

            return criteria;
        }

        /// <summary>
        /// Collects a project's audiences in batches of 100 without filtering by state, for the
        /// name checks in SaveAudience. Returns an empty list when the first response or its
        /// Audiences is null. Pages 2 up to the count read from the first Link entry are appended
        /// in order. With no link, or a count of 0, only the first batch is returned.
        /// </summary>
        public static List<Audience> GetlAllAudiencesAllStatesApiTotal(string personalToken, long projectId)
        {
            var apiAudience = new AudienceApi(null, personalToken);
            var responseAudience = apiAudience.ListAudiences(projectId, 100, 0);
            var listAudiences = new List<Audience>();
            if (responseAudience != null)
            {
                if (responseAudience.Audiences != null)
                {
                    listAudiences = responseAudience.Audiences.ToList();

                    if (responseAudience.Link != null)
                    {
                        var pageLink = responseAudience.Link.FirstOrDefault();
                        var totalPages = 0;
                        if (!string.IsNullOrEmpty(pageLink))
                        {
                            totalPages = GetTotalPages(pageLink);
                        }

                        if (totalPages > 0)
                        {
                            for (var i = 2; i <= totalPages; i++)
                            {
                                responseAudience = apiAudience.ListAudiences(projectId, 100, i);
                                var listTemp = responseAudience.Audiences.ToList();
                                listAudiences.AddRange(listTemp);
                            }
                        }
                    }
                }
            }

            return listAudiences;
        }

        /// <summary>
        /// Builds one model per experiment variation, with a result row per metric. Metrics with
        /// the unique aggregator are named after the event whose IdOriginal equals their EventId,
        /// or null if none matches. Metrics summing revenue are named "Overall Revenue". Only
        /// variation-level results are kept. With experimentResults null, every variation is still
        /// returned with an empty Results list.
        /// </summary>
        public static List<OptimizelyVariationModel> ProcessVariation(Experiment experimentItem, ExperimentResults experimentResults, IList<Event> listEvents)
        {
            var variationList = experimentItem.Variations;
            var outputVariationList = new List<OptimizelyVariationModel>();
            var improvementData = "";

            var outputVariationWithMetricList = new List<OptimizelyVariationAllResultsModel>();
            if (experimentResults != null)
            {
                foreach (var metric in experimentResults.Metrics.Where(item => item.Aggregator == "unique"))
                {
                    var outputMetricVariation = new OptimizelyVariationAllResultsModel();
                    if (metric.Results != null)
                    {
                        outputMetricVariation.ResultsVariant = metric.Results.Where(item => item.Value.Level == "variation").ToList();
                        if (metric.EventId != null)
                        {
                            var itemEvent = listEvents.FirstOrDefault(item => item.IdOriginal == metric.EventId);
                            outputMetricVariation.MetricName = itemEvent?.Name;
                        }
                    }

                    // A metric with null Results is still added. Its ResultsVariant stays null,
                    // and the variation loop skips it.
                    outputVariationWithMetricList.Add(outputMetricVariation);
                }

                foreach (var metric in experimentResults.Metrics.Where(item => item.Aggregator == "sum" && item.Field.Equals("revenue")))
                {
                    var outputMetricVariation = new OptimizelyVariationAllResultsModel();
                    if (metric.Results != null)
                    {
                        outputMetricVariation.ResultsVariant = metric.Results.Where(item => item.Value.Level == "variation").ToList();
                        outputMetricVariation.MetricName = "Overall Revenue";
                    }

                    outputVariationWithMetricList.Add(outputMetricVariation);
                }
            }

            if (variationList != null)
            {
                foreach (var variationItem in variationList)
                {
                    var outputVariation = new OptimizelyVariationModel();
                    // A variation without an id is mapped to 0.
                    outputVariation.VariationId = variationItem.VariationId == null ? 0 : variationItem.VariationId.Value;
                    outputVariation.VariationName = variationItem.Name;
                    outputVariation.Results = new List<OptimizelyVariationResultModel>();
                    foreach (var itemVariantList in outputVariationWithMetricList)
                    {
                        if (itemVariantList.ResultsVariant != null)
                        {
                            // Results are matched to this variation by comparing its id as text
                            // with the result's VariationId.
                            var itemVariantVariationListFinal = itemVariantList.ResultsVariant.Where(item => item.Value.VariationId == variationItem.VariationId.Value.ToString());

                            if (itemVariantVariationListFinal != null && itemVariantVariationListFinal.Count() > 0)
                            {
                                foreach (var itemVariantResult in itemVariantVariationListFinal)
                                {
                                    improvementData = "";
                                    if (itemVariantResult.Value.Lift != null)
                                    {
                                        // Lift is a fraction shown as a percentage: 0.125 becomes
                                        // "12.5". Rate is scaled the same way for the conversion
                                        // rate.
                                        improvementData = itemVariantResult.Value.Lift.Value == null ? "" : string.Format("{0}", itemVariantResult.Value.Lift.Value * 100);
                                    }

                                    // Visitor counts come from the reach data stored under the
                                    // same key as the result. When no entry matches, the default
                                    // pair has a null Value and visitors read "0".
                                    var reachFinal = experimentResults.Reach.Variations.FirstOrDefault(item => item.Key == itemVariantResult.Key);

                                    var conversionsString = itemVariantResult.Value.Value == null ? "" : itemVariantResult.Value.Value.ToString();
                                    var visitorsString = reachFinal.Value == null ? "0" : reachFinal.Value.Count.ToString();
                                    var conversionRateString = itemVariantResult.Value.Rate == null ? "" : string.Format("{0}", itemVariantResult.Value.Rate.Value * 100);
                                    // Value and Rate are divided by 100 for the money columns, and
                                    // the 0.## format drops trailing zeros. A Value of 12345 shows
                                    // as "$123.45" and 500 shows as "$5".
                                    var totalRevenueData = itemVariantResult.Value.Value == null ? decimal.Zero : Convert.ToDecimal(itemVariantResult.Value.Value) / 100;
                                    var revenuePerVisitorData = itemVariantResult.Value.Rate == null ? decimal.Zero : Convert.ToDecimal(itemVariantResult.Value.Rate) / 100;

                                    // A row is kept only if at least one of conversions, visitors,
                                    // conversion rate or improvement is neither empty nor "0", so
                                    // metrics with no data for this variation add nothing.
                                    if ((!string.IsNullOrEmpty(conversionsString) && !conversionsString.Equals("0"))
                                        || (!string.IsNullOrEmpty(visitorsString) && !visitorsString.Equals("0"))
                                        || (!string.IsNullOrEmpty(conversionRateString) && !conversionRateString.Equals("0"))
                                        || (!string.IsNullOrEmpty(improvementData) && !improvementData.Equals("0")))
                                    {
                                        outputVariation.Results.Add(new OptimizelyVariationResultModel
                                        {
                                            Goal = itemVariantList.MetricName,
                                            Conversions = itemVariantResult.Value.Value == null ? "" : itemVariantResult.Value.Value.ToString(),
                                            Visitors = reachFinal.Value == null ? "0" : reachFinal.Value.Count.ToString(),
                                            ConversionRate = itemVariantResult.Value.Rate == null ? "" : string.Format("{0}", itemVariantResult.Value.Rate.Value * 100),
                                            Improvement = improvementData,
                                            TotalRevenue = "$" + totalRevenueData.ToString("0.##"),
                                            RevenuePerVisitor = "$" + revenuePerVisitorData.ToString("0.##"),
                                        });
                                    }
                                }
                            }
                        }
                    }

                    // Each variation is added even when none of its rows passed the filter.
                    outputVariationList.Add(outputVariation);
                }
            }

            return outputVariationList;
        }

        public static void ExecuteProcessJob()
        {
            // Without a stored configuration the job does nothing.
            var config = ConfigOptimizelyIntegrationDds.GetOptimizelyIntegrationConfiguration();
            if (config != null)
            {
                var personalToken = config.PersonalToken;
                // Only active projects whose IdOriginal, as text, appears in config.ListProjectId
                // are processed. They run one after another, and each makes several API calls.
                var responseProjectList = GetlAllProjectApiTotal(personalToken).Where(item => config.ListProjectId.Contains(item.IdOriginal.ToString())).ToList();
                var outputProjectHelperList = new List<OptimizelyProjectHelper>();
                foreach (var itemProject in responseProjectList)
                {
                    var outputProjectHelper = ProcessEachProject(personalToken, itemProject);

                    outputProjectHelperList.Add(outputProjectHelper);
                }

                // The new list replaces ProjectData wholesale, in the existing record or in a new
                // one if none is stored. The state is set to Finished before saving.
                var dataDds = OptimizelyDataDds.GetOptimizelyDataDds();
                if (dataDds != null)
                {
                    dataDds.ProjectData = outputProjectHelperList;
                    dataDds.OptimizelyDataStateActionEnum = OptimizelyDataStateAction.Finished;
                    dataDds.Save(false);
                }
                else
                {
                    var saveDds = new OptimizelyDataDds();
                    saveDds.ProjectData = outputProjectHelperList;
                    saveDds.OptimizelyDataStateActionEnum = OptimizelyDataStateAction.Finished;
                    saveDds.Save(false);
                }
            }
        }

        /// <summary>
        /// Gathers one project's data: its running, paused or campaign-paused experiments, one
        /// results request per experiment, and its non-archived pages, events and audiences.
        /// IdOriginal on the project and on each experiment must have a value, because .Value is
        /// read directly.
        /// </summary>
        public static OptimizelyProjectHelper ProcessEachProject(string personalToken, Project itemProject)
        {
            var responseExperimentList = GetlAllExperimentApiTotal(personalToken, itemProject.IdOriginal.Value);
            var outputProject = new OptimizelyProjectHelper
            {
                ProjectId = itemProject.IdOriginal.Value,
                Project = itemProject
            };

            outputProject.ExperimentsHelper = new List<OptimizelyExperimentHelper>();
            foreach (var experimentItem in responseExperimentList)
            {
                var responseExperimentResult = GetlExperimentResultsApi(personalToken, experimentItem.IdOriginal.Value);
                var experimentOutput = new OptimizelyExperimentHelper()
                {
                    ExperimentId = experimentItem.IdOriginal.Value,
                    Experiment = experimentItem,
                    ExperimentResults = responseExperimentResult
                };

                outputProject.ExperimentsHelper.Add(experimentOutput);
            }

            outputProject.Pages = GetlAllPagesApiTotal(personalToken, itemProject.IdOriginal.Value);
            outputProject.Events = GetlAllEventsApiTotal(personalToken, itemProject.IdOriginal.Value);
            outputProject.Audiences = GetlAllAudiencesApiTotal(personalToken, itemProject.IdOriginal.Value);

            return outputProject;
        }

        /// <summary>
        /// Returns only projects whose Status is active, gathered in batches of 100 with the same
        /// paging as the other fetches. An empty list comes back when the first response is null.
        /// </summary>
        public static List<Project> GetlAllProjectApiTotal(string personalToken)
        {
            var apiProject = new ProjectApi(null, personalToken);
            var responseProject = apiProject.ListProjects(100, 0);
            var responseProjectList = new List<Project>();
            if (responseProject != null)
            {
                responseProjectList = responseProject.Projects.Where(item => item.Status == "active").ToList();
                if (responseProject.Link != null)
                {
                    var pageLink = responseProject.Link.FirstOrDefault();
                    var totalPages = 0;
                    if (!string.IsNullOrEmpty(pageLink))
                    {
                        totalPages = GetTotalPages(pageLink);
                    }

                    if (totalPages > 0)
                    {
                        for (var i = 2; i <= totalPages; i++)
                        {
                            responseProject = apiProject.ListProjects(100, i);
                            var listTemp = responseProject.Projects.Where(item => item.Status == "active").ToList();
                            responseProjectList.AddRange(listTemp);
                        }
                    }
                }
            }

            return responseProjectList;
        }

        /// <summary>
        /// Keeps experiments whose Status is running, paused or campaign_paused. Every other status
        /// is left out of the stored data.
        /// </summary>
        public static List<Experiment> GetlAllExperimentApiTotal(string personalToken, long projectId)
        {
            var apiExperiment = new ExperimentApi(null, personalToken);
            var responseExperiment = apiExperiment.ListExperimentsByProject(projectId, 100, 0);
            var responseExperimentList = new List<Experiment>();
            if (responseExperiment.Experiments != null)
            {
                responseExperimentList = responseExperiment.Experiments.Where(item => item.Status == "running" || item.Status == "paused" || item.Status == "campaign_paused").ToList();

                if (responseExperiment.Link != null)
                {
                    var pageLink = responseExperiment.Link.FirstOrDefault();
                    var totalPages = 0;
                    if (!string.IsNullOrEmpty(pageLink))
                    {
                        totalPages = GetTotalPages(pageLink);
                    }

                    if (totalPages > 0)
                    {
                        for (var i = 2; i <= totalPages; i++)
                        {
                            responseExperiment = apiExperiment.ListExperimentsByProject(projectId, 100, i);
                            var listTemp = responseExperiment.Experiments.Where(item => item.Status == "running" || item.Status == "paused" || item.Status == "campaign_paused").ToList();
                            responseExperimentList.AddRange(listTemp);
                        }
                    }
                }
            }

            return responseExperimentList;
        }

        /// <summary>
        /// Makes one request per call. ProcessEachProject calls this once for each experiment.
        /// </summary>
        public static ExperimentResults GetlExperimentResultsApi(string personalToken, long experimentItem)
        {
            var apiExperiment = new ExperimentApi(null, personalToken);

            return apiExperiment.GetExperimentResults(experimentItem);
        }

        /// <summary>
        /// Returns the project's non-archived events across all pages. It returns an empty list
        /// when the first response or its Events is null.
        /// </summary>
        public static List<Event> GetlAllEventsApiTotal(string personalToken, long projectId)
        {
            var apiEvent = new EventApi(null, personalToken);
            var responseEvent = apiEvent.ListEvents(projectId, 100, 0);
            var responseEventList = new List<Event>();
            if (responseEvent != null)
            {
                if (responseEvent.Events != null)
                {
                    responseEventList = responseEvent.Events.Where(item => item.Archived == false).ToList();

                    if (responseEvent.Link != null)
                    {
                        var pageLink = responseEvent.Link.FirstOrDefault();
                        var totalPages = 0;
                        if (!string.IsNullOrEmpty(pageLink))
                        {
                            totalPages = GetTotalPages(pageLink);
                        }

                        if (totalPages > 0)
                        {
                            for (var i = 2; i <= totalPages; i++)
                            {
                                responseEvent = apiEvent.ListEvents(projectId, 100, i);
                                var listTemp = responseEvent.Events.Where(item => item.Archived == false).ToList();
                                responseEventList.AddRange(listTemp);
                            }
                        }
                    }
                }
            }

            return responseEventList;
        }

        /// <summary>
        /// Returns the project's non-archived pages across all pages. It returns an empty list when
        /// the first response or its Pages is null.
        /// </summary>
        public static List<Page> GetlAllPagesApiTotal(string personalToken, long projectId)
        {
            var apiPage = new PageApi(null, personalToken);
            var responsePage = apiPage.ListPages(projectId, 100, 0);
            var responsePageList = new List<Page>();
            if (responsePage != null)
            {
                if (responsePage.Pages != null)
                {
                    responsePageList = responsePage.Pages.Where(item => item.Archived == false).ToList();
                    if (responsePage.Link != null)
                    {
                        var pageLink = responsePage.Link.FirstOrDefault();
                        var totalPages = 0;
                        if (!string.IsNullOrEmpty(pageLink))
                        {
                            totalPages = GetTotalPages(pageLink);
                        }

                        if (totalPages > 0)
                        {
                            for (var i = 2; i <= totalPages; i++)
                            {
                                responsePage = apiPage.ListPages(projectId, 100, i);
                                var listTemp = responsePage.Pages.Where(item => item.Archived == false).ToList();
                                responsePageList.AddRange(listTemp);
                            }
                        }
                    }
                }
            }

            return responsePageList;
        }

        /// <summary>
        /// Same paging as GetlAllAudiencesAllStatesApiTotal, but archived audiences are dropped.
        /// ProcessEachProject stores this list.
        /// </summary>
        public static List<Audience> GetlAllAudiencesApiTotal(string personalToken, long projectId)
        {
            var apiAudience = new AudienceApi(null, personalToken);
            var responseAudience = apiAudience.ListAudiences(projectId, 100, 0);
            var listAudiences = new List<Audience>();
            if (responseAudience != null)
            {
                if (responseAudience.Audiences != null)
                {
                    listAudiences = responseAudience.Audiences.Where(item => item.Archived == false).ToList();

                    if (responseAudience.Link != null)
                    {
                        var pageLink = responseAudience.Link.FirstOrDefault();
                        var totalPages = 0;
                        if (!string.IsNullOrEmpty(pageLink))
                        {
                            totalPages = GetTotalPages(pageLink);
                        }

                        if (totalPages > 0)
                        {
                            for (var i = 2; i <= totalPages; i++)
                            {
                                responseAudience = apiAudience.ListAudiences(projectId, 100, i);
                                var listTemp = responseAudience.Audiences.Where(item => item.Archived == false).ToList();
                                listAudiences.AddRange(listTemp);
                            }
                        }
                    }
                }
            }

            return listAudiences;
        }

        public static Experiment GetExperimentApi(string personalToken, long experimentId)
        {
            var apiExperiment = new ExperimentApi(null, personalToken);
            // Reads a single experiment by id through a new client built from the token.
            return apiExperiment.ReadExperiment(experimentId);
        }

        /// <summary>
        /// Groups events into two models and returns them in this order: "Custom" for EventType
        /// custom, and "Pages" for every other type. Nothing is returned unless a configuration is
        /// stored and events is not null. Otherwise both groups are always added, even when one of
        /// them has no events.
        /// </summary>
        public static List<OptimizelyEventTypeModel> ProcessEvent(IList<Event> events, string personalToken, long projectId)
        {
            var outputVisitorTypeList = new List<OptimizelyEventTypeModel>();
            if (ConfigOptimizelyIntegrationDds.GetOptimizelyIntegrationConfiguration() != null && events != null)
            {
                var eventList = events.Where(item => item.EventType == "custom");
                if (eventList != null)
                {
                    var outputEventTypeCustom = new OptimizelyEventTypeModel();
                    outputEventTypeCustom.Type = "Custom";
                    outputEventTypeCustom.ListEvents = new List<OptimizelyEventModel>();
                    foreach (var itemEventCustom in eventList)
                    {
                        var outputResultEvent = new OptimizelyEventModel()
                        {
                            ApiName = itemEventCustom.Key,
                            Category = itemEventCustom.Category,
                            EventType = itemEventCustom.EventType,
                            Name = itemEventCustom.Name
                        };

                        outputEventTypeCustom.ListEvents.Add(outputResultEvent);
                    }

                    outputVisitorTypeList.Add(outputEventTypeCustom);
                }

                var eventPageList = events.Where(item => item.EventType != "custom");
                if (eventPageList != null)
                {
                    var outputEventTypePage = new OptimizelyEventTypeModel();
                    outputEventTypePage.Type = "Pages";
                    outputEventTypePage.ListEvents = new List<OptimizelyEventModel>();
                    // The project's pages are fetched once per call and used to look up page view
                    // categories by PageId.
                    var listPages = GetlAllPagesApiTotal(personalToken, projectId);
                    var category = "";
                    foreach (var itemPagemEvent in eventPageList)
                    {
                        category = "";
                        // Page view events take their category from their page, and the category
                        // stays empty when no such page is found. Other non-custom events use
                        // their own category.
                        if (itemPagemEvent.EventType == "pageview")
                        {
                            var pageItem = listPages.FirstOrDefault(item => item.IdOriginal == itemPagemEvent.PageId);
                            if (pageItem != null)
                            {
                                category = pageItem.Category;
                            }
                        }
                        else
                        {
                            category = itemPagemEvent.Category;
                        }

                        var outputResultEvent = new OptimizelyEventModel()
                        {
                            ApiName = itemPagemEvent.Key,
                            Category = category,
                            EventType = itemPagemEvent.EventType,
                            Name = itemPagemEvent.Name
                        };

                        outputEventTypePage.ListEvents.Add(outputResultEvent);
                    }

                    outputVisitorTypeList.Add(outputEventTypePage);
                }
            }

            return outputVisitorTypeList;
        }

        /// <summary>
        /// Returns one model per page, in input order, carrying only its Name. With pages null or
        /// no stored configuration the list is empty.
        /// </summary>
        public static List<OptimizelyPageModel> ProcessPages(IList<Page> pages, IList<Event> listEvents)
        {
            var outputPageList = new List<OptimizelyPageModel>();

            var configFinal = ConfigOptimizelyIntegrationDds.GetOptimizelyIntegrationConfiguration();
            if (pages != null)
            {
                if (configFinal != null)
                {
                    foreach (var pageItem in pages)
                    {
                        var eventNumbers = listEvents.Count(item => item.PageId == pageItem.IdOriginal);
                        var outputPageItem = new OptimizelyPageModel()
                        {
                            Name = pageItem.Name
                        };

                        outputPageList.Add(outputPageItem);
                    }
                }
            }

            return outputPageList;
        }

        /// <summary>
        /// Lists every visitor group from the repository resolved through the service locator. Each
        /// criterion is recorded by Id and by the type name of its model, the same name
        /// SaveAudience compares with "TimeOfDayModel".
        /// </summary>
        public static List<OptimizelyVisitorGroupItemModel> GetListVisitorGroups()
        {
            var visitorGroupItemList = new List<OptimizelyVisitorGroupItemModel>();
            var visitorGroupsRepository = ServiceLocator.Current.GetInstance<IVisitorGroupRepository>();
            var visitorGroupList = visitorGroupsRepository.List();

            foreach (var visitorGroupItem in visitorGroupList)
            {
                var outputVisitorGroupItemModel = new OptimizelyVisitorGroupItemModel()
                {
                    Id = visitorGroupItem.Id,
                    Name = visitorGroupItem.Name,
                };

                var visitorGroupCriteriaItemList = new List<OptimizelyVisitorGroupCriteriaItemModel>();
                foreach (var criteriaItem in visitorGroupItem.Criteria)
                {
                    var visitorGroupCriteriaItemModel = new OptimizelyVisitorGroupCriteriaItemModel()
                    {
                        Id = criteriaItem.Id,
                        Name = criteriaItem.Model.GetType().Name
                    };

                    visitorGroupCriteriaItemList.Add(visitorGroupCriteriaItemModel);
                }

                outputVisitorGroupItemModel.Criteria = visitorGroupCriteriaItemList;

                visitorGroupItemList.Add(outputVisitorGroupItemModel);
            }

            return visitorGroupItemList;
        }

        public static void SaveDdds(string cacheKey)
        {
            // Stores the given cache key as a CacheKeyDds record.
            var keyDicDds = new CacheKeyDds(cacheKey);
            keyDicDds.Save(false);
        }

        /// <summary>
        /// Reads a page count from a pagination link. It takes the text after the last
        /// "&amp;page=", drops the final character, then cuts at the first "&amp;" or, if there is
        /// none, at the first "&gt;". For "...&amp;page=4&gt;; rel=last" that gives "4&gt;;
        /// rel=last", then "4&gt;; rel=las", then "4". For "...&amp;page=3&amp;per_page=100&gt;" it
        /// gives "3".
        /// </summary>
        private static int GetTotalPages(string linkData)
        {
            var totalPages = 0;
            var matchData = "&page=";
            var index = linkData.LastIndexOf(matchData);
            var firstPosition = matchData.Length + index;
            var secondPosition = linkData.Length - firstPosition - 1;
            var finalNumber = linkData.Substring(firstPosition, secondPosition);
            matchData = "&";
            index = finalNumber.IndexOf(matchData);
            if (index != -1)
            {
                finalNumber = finalNumber.Substring(0, index);
            }
            else
            {
                matchData = ">";
                index = finalNumber.IndexOf(matchData);
                if (index != -1)
                {
                    finalNumber = finalNumber.Substring(0, index);
                }
            }

            // TryParse leaves 0 when the remainder is not a number, and callers then keep only
            // their first batch.
            int.TryParse(finalNumber, out totalPages);

            return totalPages;
        }
    }
}
