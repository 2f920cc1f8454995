/*
 * Wraps the campaign endpoints of a remote REST API: listing a project's campaigns, reading one,
 * fetching its results over an optional time window, and creating, updating and deleting
 * campaigns. Each async method builds an endpoint path and optional query parameters and hands
 * them, with the personal token, to HttpConnectionManager. It then maps the returned JSON onto the
 * campaign data types. Each synchronous method blocks on its async twin's Result. The base URL,
 * the token and the helpers for queries, endpoints and list mapping come from BaseApi.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Jallenor.Optimizely.Client.Api.Enums;
using Jallenor.Optimizely.Client.Api.Helpers;
using Jallenor.Optimizely.Client.Data.Campaigns;
using Jallenor.Optimizely.Client.Http;

namespace Jallenor.Optimizely.Client.Api
{
    public class CampaignApi : BaseApi
    {
        /// <summary>
        /// Both arguments default to null and are passed unchanged to BaseApi.
        /// </summary>
        public CampaignApi(string baseUrl = null, string personalToken = null) 
            : base(baseUrl, personalToken) { }

        /// <summary>
        /// The synchronous wrappers pass false for continueOnCapturedContext, so the awaits inside
        /// resume without the caller's synchronization context. Blocking on Result from a UI or
        /// classic ASP.NET thread would otherwise deadlock. Failures surface wrapped in an
        /// AggregateException.
        /// </summary>
        public IList<Campaign> ListCampaigns(long projectId, int perPage = 0, int page = 0)
            => ListCampaignsAsync(projectId, perPage, page, false).Result;
        public async Task<IList<Campaign>> ListCampaignsAsync(long projectId, int perPage = 0, int page = 0,
            bool continueOnCapturedContext = true)
        {
            // Starts null and is passed by ref, so AddQueryParam can assign it; whatever it holds
            // afterwards is what the request carries.
            System.Collections.Specialized.NameValueCollection queryParams = null;
            AddQueryParam("project_id", projectId.ToString(), ref queryParams);
            // Zero or negative paging values are passed as null instead of a number: perPage 0
            // gives null, while perPage 25 gives "25".
            AddQueryParam("per_page", perPage > 0 ? perPage.ToString() : null, ref queryParams);
            AddQueryParam("page",     page    > 0 ? page.ToString()    : null, ref queryParams);

            var jArray = await HttpConnectionManager.PerformGetArrayAsync(CreateEndpoint("campaigns"),
                                              PersonalToken, queryParams, continueOnCapturedContext)
                                                    .ConfigureAwait(continueOnCapturedContext);
            // Only the array part of the response is mapped; unlike the event listing, the Link
            // value on the response is not kept.
            return GetObjectList<Campaign>(jArray.JArray);
        }

        public Campaign ReadCampaign(long campaignId) => ReadCampaignAsync(campaignId, false).Result;
        public async Task<Campaign> ReadCampaignAsync(long campaignId, bool continueOnCapturedContext = true)
        {
            var jContent = await HttpConnectionManager.PerformGetAsync(CreateEndpoint($"campaigns/{campaignId}"), 
                                                        PersonalToken, null, continueOnCapturedContext)
                                                      .ConfigureAwait(continueOnCapturedContext);
            // The null-conditional yields null instead of throwing when the call returns no
            // content.
            return jContent?.ToObject<Campaign>();
        }
        
        public CampaignResults GetCampaignResults(long campaignId, DateTime? startTime = null,
            DateTime? endTime = null) => GetCampaignResultsAsync(campaignId, startTime, endTime, false).Result;
        public async Task<CampaignResults> GetCampaignResultsAsync(long campaignId, DateTime? startTime = null,
            DateTime? endTime = null, bool continueOnCapturedContext = true)
        {
            System.Collections.Specialized.NameValueCollection queryParams = null;
            // A missing bound is sent as an empty string; a given one is formatted with
            // _dateTimeFormat, so both bounds share one text format.
            AddQueryParam("start_time", startTime != null ? ((DateTime)startTime).ToString(_dateTimeFormat) : string.Empty, ref queryParams);
            AddQueryParam("end_time",   endTime   != null ? ((DateTime)endTime  ).ToString(_dateTimeFormat) : string.Empty, ref queryParams);

            // The configured awaitable is stored here and awaited on the return line. This behaves
            // like awaiting at once, since nothing runs in between.
            var jContent = HttpConnectionManager.PerformGetAsync(CreateEndpoint($"campaigns/{campaignId}/results"), 
                                              PersonalToken, queryParams, continueOnCapturedContext)
                                                .ConfigureAwait(continueOnCapturedContext);
            return (await jContent)?.ToObject<CampaignResults>();
        }

        public Campaign CreateCampaign(Campaign campaign, 
            StateAction action = StateAction.None) => CreateCampaignAsync(campaign, action, false).Result;
        public async Task<Campaign> CreateCampaignAsync(Campaign campaign, 
            StateAction action = StateAction.None, bool continueOnCapturedContext = true)
        {
            System.Collections.Specialized.NameValueCollection queryParams = null;
            // None, Resume, Unarchive and Pause all send an empty action on create, so only the
            // remaining StateAction members ask for a state change. Each of those is sent as its
            // member name in lower case.
            AddQueryParam("action",
                (action == StateAction.None    || action == StateAction.Resume ||
                 action == StateAction.Unarchive || action == StateAction.Pause)
                    ? string.Empty
                    : action.ToString().ToLowerInvariant(), ref queryParams);

            var jContent = await HttpConnectionManager.PerformPostAsync(CreateEndpoint("campaigns"), 
                                                        PersonalToken, campaign, queryParams, continueOnCapturedContext)
                                                      .ConfigureAwait(continueOnCapturedContext);
            return jContent?.ToObject<Campaign>();
        }
        
        public Campaign UpdateCampaign(long campaignId, Campaign campaign, 
            StateAction action = StateAction.None) => UpdateCampaignAsync(campaignId, campaign, action, false).Result;
        public async Task<Campaign> UpdateCampaignAsync(long campaignId, Campaign campaign,
            StateAction action = StateAction.None, bool continueOnCapturedContext = true)
        {
            System.Collections.Specialized.NameValueCollection queryParams = null;
            // Unlike creation, only None is suppressed here: Pause is sent as "pause" and Resume
            // as "resume".
            AddQueryParam("action",
                (action == StateAction.None) ? string.Empty : action.ToString().ToLowerInvariant(), ref queryParams);

            // The campaign travels as the PATCH body together with the action query built above.
            var jContent = await HttpConnectionManager.PerformPatchAsync(CreateEndpoint($"campaigns/{campaignId}"),
                                            PersonalToken, campaign, queryParams, continueOnCapturedContext)
                                                      .ConfigureAwait(continueOnCapturedContext);
            return jContent?.ToObject<Campaign>();
        }

        /// <summary>
        /// Returns the raw response rather than a mapped object, so callers check its status
        /// themselves.
        /// </summary>
        public HttpResponseMessage DeleteCampaign(long campaignId)
            => DeleteCampaignAsync(campaignId, false).Result;
        public async Task<HttpResponseMessage> DeleteCampaignAsync(long campaignId,
            bool continueOnCapturedContext = true) =>
                await HttpConnectionManager.PerformDeleteAsync(CreateEndpoint($"campaigns/{campaignId}"),
                                                   PersonalToken, null, continueOnCapturedContext)
                                           .ConfigureAwait(continueOnCapturedContext);
    }
}
