/*
 * Calls the attribute endpoints of the v2 REST API. Each async method builds a URI with
 * CreateEndpoint, sends it with the instance's personal token through HttpConnectionManager, and
 * maps the JSON reply onto Attribute objects. Each sync method blocks on its async twin with
 * continueOnCapturedContext set to false. The only state is the URL and token fixed in the
 * constructor.
 */
using Newtonsoft.Json.Linq;
using Jallenor.Optimizely.Client.Api.Helpers;
using Jallenor.Optimizely.Client.Data.Attributes;
using Jallenor.Optimizely.Client.Http;
using Jallenor.Optimizely.Client.Util;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net.Http;
using System.Threading.Tasks;
using Attribute = Jallenor.Optimizely.Client.Data.Attributes.Attribute;

namespace Jallenor.Optimizely.Client.Api
{
    public class AttributeApi : BaseApi
    {
        /// <summary>
        /// Null or whitespace arguments fall back to the ApiConfiguration values inside BaseApi.
        /// </summary>
        public AttributeApi(string baseUrl = null, string personalToken = null) :
            base(baseUrl, personalToken)
        {
        }

        #region sync methods

        public IList<Attribute> ListAttributes(Int64 projectId, int perPage = 0, int page = 0)
        {
            // Passing false keeps the awaits from resuming on a context that .Result is blocking,
            // which would deadlock under a single-threaded synchronization context; failures
            // arrive wrapped in an AggregateException.
            return ListAttributesAsync(projectId, perPage, page, false).Result;
        }

        public async Task<IList<Attribute>> ListAttributesAsync(Int64 projectId, int perPage = 0, int page = 0, bool continueOnCapturedContext = true)
        {
            NameValueCollection query = null;
            AddQueryParam("project_id", projectId.ToString(), ref query);
            // Zero or negative values become an empty string, which AddQueryParam drops, so
            // perPage 0 and page 3 send only project_id and page=3.
            AddQueryParam("per_page", perPage > 0 ? perPage.ToString() : string.Empty, ref query);
            AddQueryParam("page", page > 0 ? page.ToString() : string.Empty, ref query);
            JArrayHelper jarray = await HttpConnectionManager.PerformGetArrayAsync(
                CreateEndpoint("attributes"), this.PersonalToken, query, continueOnCapturedContext).ConfigureAwait(continueOnCapturedContext);
            // Gives null rather than an empty list when the reply array is empty; the Link on
            // jarray is not passed on, unlike in ListAudiencesAsync.
            return GetObjectList<Attribute>(jarray.JArray);
        }

        public Attribute ReadAttribute(long attributeId)
        {
            return ReadAttributeAsync(attributeId, false).Result;
        }

        public async Task<Data.Attributes.Attribute> ReadAttributeAsync(Int64 attributeId, bool continueOnCapturedContext = true)
        {
            JObject output = await HttpConnectionManager.PerformGetAsync(
                CreateEndpoint(string.Format("attributes/{0}", attributeId)), this.PersonalToken, null, continueOnCapturedContext).ConfigureAwait(continueOnCapturedContext);
            // A null reply maps to a null Attribute instead of throwing.
            return output?.ToObject<Data.Attributes.Attribute>();
        }

        public Attribute CreateAttribute(Attribute attribute)
        {
            return CreateAttributeAsync(attribute, false).Result;
        }

        public async Task<Data.Attributes.Attribute> CreateAttributeAsync(Attribute attribute, bool continueOnCapturedContext = true)
        {
            // The attribute is sent as the POST body and the reply is mapped back to a new
            // Attribute.
            JObject output = await HttpConnectionManager.PerformPostAsync(
                CreateEndpoint("attributes"), this.PersonalToken, attribute, null, continueOnCapturedContext).ConfigureAwait(continueOnCapturedContext);
            return output?.ToObject<Data.Attributes.Attribute>();
        }

        public Attribute UpdateAttribute(Int64 attributeId, Attribute attribute)
        {
            return UpdateAttributeAsync(attributeId, attribute, false).Result;
        }

        public async Task<Data.Attributes.Attribute> UpdateAttributeAsync(Int64 attributeId, Attribute attribute, bool continueOnCapturedContext = true)
        {
            // The id in the path selects the record; the attribute goes as the PATCH body.
            JObject output = await HttpConnectionManager.PerformPatchAsync(
                CreateEndpoint(string.Format("attributes/{0}", attributeId)), this.PersonalToken, attribute, null, continueOnCapturedContext).ConfigureAwait(continueOnCapturedContext);
            return output?.ToObject<Data.Attributes.Attribute>();
        }

        public HttpResponseMessage DeleteAttribute(Int64 attributeId)
        {
            return DeleteAttributeAsync(attributeId, false).Result;
        }

        public async Task<HttpResponseMessage> DeleteAttributeAsync(Int64 attributeId, bool continueOnCapturedContext = true)
        {
            // The HttpResponseMessage is returned unread, so the caller must inspect its status.
            return await HttpConnectionManager.PerformDeleteAsync(
                CreateEndpoint(string.Format("attributes/{0}", attributeId)), this.PersonalToken, null, continueOnCapturedContext).ConfigureAwait(continueOnCapturedContext);
        }

        #endregion
    }
}
