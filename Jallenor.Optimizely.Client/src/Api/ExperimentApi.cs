using System;
using System.Collections.Specialized;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Jallenor.Optimizely.Client.Api.Helpers;
using Jallenor.Optimizely.Client.Data.Experiments;
using Jallenor.Optimizely.Client.Http;
using Newtonsoft.Json.Linq;
using Jallenor.Optimizely.Client.Api.Enums;

namespace Jallenor.Optimizely.Client.Api
{
    /// <summary>
    /// Optimizely API Client for Experiments.
    /// </summary>
    public class ExperimentApi : BaseApi
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ExperimentApi" /> class.
        /// </summary>
        /// <param name="baseUrl">The base URL.</param>
        /// <param name="personalToken">The personal token.</param>
        public ExperimentApi(string baseUrl = null, string personalToken = null) : base(baseUrl, personalToken)
        {
        }
        #endregion

        /// <summary>
        /// Performs a list of experiments based on the project identifier.
        /// </summary>
        /// <param name="projectId">The project identifier.</param>
        /// <param name="perPage">The maximum number to return.</param>
        /// <param name="page">The page to start from.</param>
        /// <param name="includeClassic">if set to <c>true</c> [include classic].</param>
        /// <returns>The collection of experiments in the project.</returns>
        public ExperimentHelper ListExperimentsByProject(long projectId, int perPage = 0, int page = 0, bool includeClassic = false)
        {
            // Blocks on the async call. Passing false for continueOnCapturedContext lets the
            // continuation resume off the caller's context, so waiting on Result here does not
            // need that context to be free.
            return ListExperimentsByProjectAsync(projectId, perPage, page, includeClassic, false).Result;
        }

        /// <summary>
        /// Performs an asychronous list of experiments based on the project identifier.
        /// </summary>
        /// <param name="projectId">The project identifier.</param>
        /// <param name="perPage">The maximum number to return.</param>
        /// <param name="page">The page to start from.</param>
        /// <param name="includeClassic">if set to <c>true</c> [include classic].</param>
        /// <param name="continueOnCapturedContext">if set to <c>true</c> [continue on captured context].</param>
        /// <returns>The collection of experiments in the project.</returns>
        public async Task<ExperimentHelper> ListExperimentsByProjectAsync(long projectId, int perPage = 0, int page = 0, bool includeClassic = false, bool continueOnCapturedContext = true)
        {
            // Passing 0 as the campaign identifier means ListExperimentsAsync sends no
            // campaign_id, so only project_id filters the list.
            return await ListExperimentsAsync(continueOnCapturedContext, projectId, 0, perPage, page, includeClassic).ConfigureAwait(continueOnCapturedContext);
        }

        /// <summary>
        /// Performs a list of experiments based on the campaign identifier.
        /// </summary>
        /// <param name="campaignId">The campaign identifier.</param>
        /// <param name="perPage">The maximum number to return.</param>
        /// <param name="page">The page to start from.</param>
        /// <param name="includeClassic">if set to <c>true</c> [include classic].</param>
        /// <returns>The collection of experiments in the campaign.</returns>
        public ExperimentHelper ListExperimentsByCampaign(long campaignId, int perPage = 0, int page = 0, bool includeClassic = false)
        {
            // Blocks on the async form and passes false so the wait does not need the caller's
            // captured context.
            return ListExperimentsByCampaignAsync(campaignId, perPage, page, includeClassic, false).Result;
        }

        /// <summary>
        /// Performs an asynchronous experiment list based on the campaign identifier.
        /// </summary>
        /// <param name="campaignId">The campaign identifier.</param>
        /// <param name="perPage">The maximum number to return.</param>
        /// <param name="page">The page to start from.</param>
        /// <param name="includeClassic">if set to <c>true</c> [include classic].</param>
        /// <param name="continueOnCapturedContext">if set to <c>true</c> [continue on captured context].</param>
        /// <returns>The collection of experiments in the campaign.</returns>
        public async Task<ExperimentHelper> ListExperimentsByCampaignAsync(long campaignId, int perPage = 0, int page = 0, bool includeClassic = false, bool continueOnCapturedContext = true)
        {
            // Passing 0 as the project identifier means ListExperimentsAsync sends no project_id,
            // so only campaign_id filters the list.
            return await ListExperimentsAsync(continueOnCapturedContext, 0, campaignId, perPage, page, includeClassic).ConfigureAwait(continueOnCapturedContext);
        }

        /// <summary>
        /// Performs the API call to the experiments endpoint and returns the specified experiment data.
        /// </summary>
        /// <param name="experimentId">The experiment identifier.</param>
        /// <returns>The experiment data.</returns>
        public Experiment ReadExperiment(long experimentId)
        {
            // Blocks on the async form and passes false so the wait does not need the caller's
            // captured context.
            return ReadExperimentAsync(experimentId, false).Result;
        }

        /// <summary>
        /// Performs the asynchronous API call to the experiments endpoint and returns the specified experiment data.
        /// </summary>
        /// <param name="experimentId">The experiment identifier.</param>
        /// <param name="continueOnCapturedContext">if set to <c>true</c> [continue on captured context].</param>
        /// <returns>The experiment data.</returns>
        public async Task<Experiment> ReadExperimentAsync(long experimentId, bool continueOnCapturedContext = true)
        {
            // No query parameters are sent, so null is passed in their place.
            var json = await HttpConnectionManager.PerformGetAsync(CreateEndpoint($"experiments/{experimentId}"), PersonalToken, null, continueOnCapturedContext).ConfigureAwait(continueOnCapturedContext);

            // A null response yields null rather than an exception, so callers must check for it.
            return json?.ToObject<Experiment>();
        }

        /// <summary>
        /// Performs the API call to the experiments endpoint and returns the specified experiment result set.
        /// </summary>
        /// <param name="experimentId">The experiment identifier.</param>
        /// <param name="baselineVariationId">The baseline variation identifier.</param>
        /// <param name="startTime">The start time.</param>
        /// <param name="endTime">The end time.</param>
        /// <returns>The experiment result set.</returns>
        public ExperimentResults GetExperimentResults(long experimentId, long baselineVariationId = 0, DateTime? startTime = null, DateTime? endTime = null)
        {
            // Blocks on the async form and passes false so the wait does not need the caller's
            // captured context.
            return GetExperimentResultsAsync(experimentId, baselineVariationId, startTime, endTime, false).Result;
        }

        /// <summary>
        /// Performs the asynchronous API call to the experiments endpoint and returns the specified experiment result set.
        /// </summary>
        /// <param name="experimentId">The experiment identifier.</param>
        /// <param name="baselineVariationId">The baseline variation identifier.</param>
        /// <param name="startTime">The start time.</param>
        /// <param name="endTime">The end time.</param>
        /// <param name="continueOnCapturedContext">if set to <c>true</c> [continue on captured context].</param>
        /// <returns>The experiment result set.</returns>
        public async Task<ExperimentResults> GetExperimentResultsAsync(long experimentId, long baselineVariationId = 0, DateTime? startTime = null, DateTime? endTime = null, bool continueOnCapturedContext = true)
        {
            // The collection starts as null and is passed by reference so AddQueryParam can create
            // and fill it.
            NameValueCollection qp = null;
            // A baseline of 0 or less gives an empty value, which marks the filter as absent; for
            // example 0 sends no baseline and 42 sends "42".
            AddQueryParam("baseline_variation_id", baselineVariationId > 0 ? baselineVariationId.ToString() : string.Empty, ref qp);
            // Both times are written with the class's shared _dateTimeFormat, so the start and end
            // bounds always use the same text format.
            AddQueryParam("start_time", startTime.HasValue ? startTime.Value.ToString(_dateTimeFormat) : string.Empty, ref qp);
            AddQueryParam("end_time", endTime.HasValue ? endTime.Value.ToString(_dateTimeFormat) : string.Empty, ref qp);

            var json = await HttpConnectionManager.PerformGetAsync(CreateEndpoint($"experiments/{experimentId}/results"), PersonalToken, qp, continueOnCapturedContext).ConfigureAwait(continueOnCapturedContext);

            // A null response yields null rather than an exception.
            return json?.ToObject<ExperimentResults>();
        }

        /// <summary>
        /// Performs the API call to the experiments endpoint to create an experiment.
        /// </summary>
        /// <param name="experiment">The experiment.</param>
        /// <param name="action">The state action to perform after creating the experiment.</param>
        /// <returns>The experiment data.</returns>
        public Experiment CreateExperiment(Experiment experiment, StateAction action = StateAction.None)
        {
            // Blocks on the async form and passes false so the wait does not need the caller's
            // captured context.
            return CreateExperimentAsync(experiment, action, false).Result;
        }

        /// <summary>
        /// Performs the asynchronous API call to the experiments endpoint to create an experiment.
        /// </summary>
        /// <param name="experiment">The experiment.</param>
        /// <param name="action">The state action to perform after creating the experiment.</param>
        /// <param name="continueOnCapturedContext">if set to <c>true</c> [continue on captured context].</param>
        /// <returns>The experiment data.</returns>
        public async Task<Experiment> CreateExperimentAsync(Experiment experiment, StateAction action = StateAction.None, bool continueOnCapturedContext = true)
        {
            // The collection starts as null and is passed by reference so AddQueryParam can create
            // and fill it.
            NameValueCollection qp = null;
            // On create, only Publish, Start and Pause become an action value, sent in lower case
            // (for example "publish"). None, Resume and Unarchive give an empty value.
            AddQueryParam("action", (action != StateAction.None && action != StateAction.Resume && action != StateAction.Unarchive)
                ? action.ToString().ToLowerInvariant()
                : string.Empty, ref qp);

            // The experiment object is passed as the request body, and the action, if any, goes in
            // the query string.
            var json = await HttpConnectionManager.PerformPostAsync(CreateEndpoint("experiments"), PersonalToken, experiment, qp, continueOnCapturedContext).ConfigureAwait(continueOnCapturedContext);

            return json?.ToObject<Experiment>();
        }

        /// <summary>
        /// Performs the API call to the experiments endpoint to update an experiment.
        /// </summary>
        /// <param name="experimentId">The experiment identifier.</param>
        /// <param name="experiment">The experiment.</param>
        /// <param name="action">The state action to perform after updating the experiment.</param>
        /// <returns>The experiment data.</returns>
        public Experiment UpdateExperiment(long experimentId, Experiment experiment, StateAction action = StateAction.None)
        {
            // Blocks on the async form and passes false so the wait does not need the caller's
            // captured context.
            return UpdateExperimentAsync(experimentId, experiment, action, false).Result;
        }

        /// <summary>
        /// Performs the asynchronous API call to the experiments endpoint to update an experiment.
        /// </summary>
        /// <param name="experimentId">The experiment identifier.</param>
        /// <param name="experiment">The experiment.</param>
        /// <param name="action">The state action to perform after updating the experiment.</param>
        /// <param name="continueOnCapturedContext">if set to <c>true</c> [continue on captured context].</param>
        /// <returns>The experiment data.</returns>
        public async Task<Experiment> UpdateExperimentAsync(long experimentId, Experiment experiment, StateAction action = StateAction.None, bool continueOnCapturedContext = true)
        {
            // The collection starts as null and is passed by reference so AddQueryParam can create
            // and fill it.
            NameValueCollection qp = null;
            // Unlike create, every action except None is sent here, including Resume and
            // Unarchive; for example Unarchive becomes "unarchive".
            AddQueryParam("action", (action != StateAction.None)
                ? action.ToString().ToLowerInvariant()
                : string.Empty, ref qp);

            // PATCH sends the experiment as the body to the experiment's own path, with the action
            // in the query string.
            var json = await HttpConnectionManager.PerformPatchAsync(CreateEndpoint($"experiments/{experimentId}"), PersonalToken, experiment, qp, continueOnCapturedContext).ConfigureAwait(continueOnCapturedContext);

            return json?.ToObject<Experiment>();
        }

        /// <summary>
        /// Performs the API call to the experiments endpoint to delete an experiment.
        /// </summary>
        /// <param name="experimentId">The experiment identifier.</param>
        /// <returns>The API response.</returns>
        public HttpResponseMessage DeleteExperiment(long experimentId)
        {
            // Blocks on the async form and passes false so the wait does not need the caller's
            // captured context.
            return DeleteExperimentAsync(experimentId, false).Result;
        }

        /// <summary>
        /// Performs the asynchronous API call to the experiments endpoint to delete an experiment.
        /// </summary>
        /// <param name="experimentId">The experiment identifier.</param>
        /// <param name="continueOnCapturedContext">if set to <c>true</c> [continue on captured context].</param>
        /// <returns>The API response.</returns>
        public async Task<HttpResponseMessage> DeleteExperimentAsync(long experimentId, bool continueOnCapturedContext = true)
        {
            // Returns the raw response rather than parsed JSON, so the caller reads the status
            // itself.
            return await HttpConnectionManager.PerformDeleteAsync(CreateEndpoint($"experiments/{experimentId}"), PersonalToken, null, continueOnCapturedContext).ConfigureAwait(continueOnCapturedContext);
        }

        /// <summary>
        /// Shared by the project and campaign listings; any identifier or paging value of 0 or less
        /// is left out of the query.
        /// </summary>
        private async Task<ExperimentHelper> ListExperimentsAsync(bool continueOnCapturedContext, long projectId = 0, long campaignId = 0, int perPage = 0, int page = 0, bool includeClassic = false)
        {
            NameValueCollection qp = null;
            var experimentHelper = new ExperimentHelper();

            // Each filter gets an empty value when it is not positive, which marks it as absent
            // rather than sending "0".
            AddQueryParam("project_id", (projectId > 0) ? projectId.ToString() : string.Empty, ref qp);
            AddQueryParam("campaign_id", (campaignId > 0) ? campaignId.ToString() : string.Empty, ref qp);
            AddQueryParam("per_page", (perPage > 0) ? perPage.ToString() : string.Empty, ref qp);
            AddQueryParam("page", (page > 0) ? page.ToString() : string.Empty, ref qp);
            // include_classic is only ever sent as "true"; false gives an empty value.
            AddQueryParam("include_classic", includeClassic ? "true" : string.Empty, ref qp);

            // The array result carries the link values along with the JSON array, so paging
            // information survives.
            var jArrayHelper = await HttpConnectionManager.PerformGetArrayAsync(CreateEndpoint("experiments"), PersonalToken, qp, continueOnCapturedContext).ConfigureAwait(continueOnCapturedContext);

            experimentHelper.Experiments = GetObjectList<Experiment>(jArrayHelper.JArray);
            // The link values are copied onto the result so callers can request further pages.
            experimentHelper.Link = jArrayHelper.Link;

            return experimentHelper;
        }
    }
}
