/*
 * Calls the audience endpoints of the v2 REST API: async methods build URIs with CreateEndpoint,
 * send them with the personal token through HttpConnectionManager and map the JSON onto Audience
 * objects. Sync methods block on them with continueOnCapturedContext false. Listing returns an
 * AudienceHelper carrying both the audiences and the Link from the array reply.
 */
using Newtonsoft.Json.Linq;
using Jallenor.Optimizely.Client.Api.Helpers;
using Jallenor.Optimizely.Client.Data.Audiences;
using Jallenor.Optimizely.Client.Http;
using Jallenor.Optimizely.Client.Util;
using System;
using System.Collections.Specialized;
using System.Threading.Tasks;

namespace Jallenor.Optimizely.Client.Api
{
    public class AudienceApi : BaseApi
    {
        public AudienceApi(string baseUrl = null, string personalToken = null) :
            base(baseUrl, personalToken)
        {
        }

        #region sync methods

        public AudienceHelper ListAudiences(Int64 projectId, int perPage = 0, int page = 0)
        {
            // False stops the inner awaits from resuming on the caller's context that .Result is
            // blocking.
            return ListAudiencesAsync(projectId, perPage, page, false).Result;
        }

        public async Task<AudienceHelper> ListAudiencesAsync(Int64 projectId, int perPage = 0, int page = 0, bool continueOnCapturedContext = true)
        {
            NameValueCollection query = null;
            // Created first so a caller always gets an object; on an empty reply Audiences is null
            // and Link is whatever jarray carried.
            AudienceHelper result = new AudienceHelper();
            // Non-positive paging values become empty strings and are left out of the query;
            // project_id is always sent.
            this.AddQueryParam("per_page", perPage > 0 ? perPage.ToString() : string.Empty, ref query);
            this.AddQueryParam("page", page > 0 ? page.ToString() : string.Empty, ref query);
            this.AddQueryParam("project_id", projectId.ToString(), ref query);
            JArrayHelper jarray = await HttpConnectionManager.PerformGetArrayAsync(
                CreateEndpoint("audiences"), this.PersonalToken, query, continueOnCapturedContext).ConfigureAwait(continueOnCapturedContext);
            result.Audiences = GetObjectList<Audience>(jarray.JArray);
            // The list call that passes on the Link value returned with the array.
            result.Link = jarray.Link;
            return result;
        }

        public Audience ReadAudience(Int64 audienceId)
        {
            return ReadAudienceAsync(audienceId, false).Result;
        }

        public async Task<Audience> ReadAudienceAsync(Int64 audienceId, bool continueOnCapturedContext = true)
        {
            JObject output = await HttpConnectionManager.PerformGetAsync(
                CreateEndpoint(string.Format("audiences/{0}", audienceId)), this.PersonalToken, null, continueOnCapturedContext).ConfigureAwait(continueOnCapturedContext);
            // A null reply maps to a null Audience.
            return output?.ToObject<Audience>();
        }

        public Audience CreateAudience(Audience audience)
        {
            return CreateAudienceAsync(audience, false).Result;
        }

        public async Task<Audience> CreateAudienceAsync(Audience audience, bool continueOnCapturedContext = true)
        {
            JObject output = await HttpConnectionManager.PerformPostAsync(
                CreateEndpoint("audiences"), this.PersonalToken, audience, null, continueOnCapturedContext).ConfigureAwait(continueOnCapturedContext);
            // The audience is the POST body; the reply is mapped back to an Audience, or null if
            // none came.
            return output?.ToObject<Audience>();
        }

        public Audience UpdateAudience(Int64 audienceId, Audience audience)
        {
            return UpdateAudienceAsync(audienceId, audience, false).Result;
        }

        public async Task<Audience> UpdateAudienceAsync(Int64 audienceId, Audience audience, bool continueOnCapturedContext = true)
        {
            // The id in the path selects the record; the audience goes as the PATCH body.
            JObject output = await HttpConnectionManager.PerformPatchAsync(
                CreateEndpoint(string.Format("audiences/{0}", audienceId)), this.PersonalToken, audience, null, continueOnCapturedContext).ConfigureAwait(continueOnCapturedContext);
            return output?.ToObject<Audience>();
        }

        #endregion
    }
}
