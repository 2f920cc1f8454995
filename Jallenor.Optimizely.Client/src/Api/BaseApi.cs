/*
 * Shared base for the API clients: it fixes the base URL and personal token at construction, turns
 * a service path into a v2 endpoint URI, collects optional query parameters and converts JSON
 * arrays into typed lists.
 */
using Newtonsoft.Json.Linq;
using Jallenor.Optimizely.Client.Util;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Jallenor.Optimizely.Client.Api
{
    public abstract class BaseApi
    {
        #region properties

        protected string BaseApiUrl { get; private set; }

        protected string PersonalToken { get; private set; }

        #endregion

        #region readonly fields

        /// <summary>
        /// T and Z are literal characters, so formatting does not convert to UTC; values must
        /// already be UTC.
        /// </summary>
        protected readonly string _dateTimeFormat = "yyyy-MM-ddTHH:mm:ss.fffZ";

        #endregion

        #region contructor

        protected BaseApi(string baseApiUrl, string personalToken)
        {
            // Each argument falls back to ApiConfiguration on its own when null or whitespace.
            this.BaseApiUrl = !string.IsNullOrWhiteSpace(baseApiUrl) ? baseApiUrl : ApiConfiguration.BaseUrl;
            this.PersonalToken = !string.IsNullOrWhiteSpace(personalToken) ? personalToken : ApiConfiguration.PersonalToken;
        }

        #endregion

        #region protected methods

        protected Uri CreateEndpoint(string servicePath)
        {
            Uri bApiUrl = null;
            // A bad base URL is only found here, at request time, raising a plain Exception.
            if (Uri.TryCreate(BaseApiUrl, UriKind.Absolute, out bApiUrl))
            {
                // Path is replaced, not appended: any path in the base URL is dropped, so
                // attributes/7 becomes host plus /v2/attributes/7.
                UriBuilder builder = new UriBuilder(bApiUrl)
                {
                    Path = string.Format("v2/{0}", servicePath)
                };
                return builder.Uri;
            }
            else
                throw new Exception("Invalid API Base URL.");
        }

        protected void AddQueryParam(string name, string value, ref NameValueCollection queryParams)
        {
            // Blank values are skipped and the collection is created lazily, so queryParams stays
            // null if nothing usable is added.
            if (!string.IsNullOrWhiteSpace(value))
            {
                if (queryParams == null)
                {
                    queryParams = new NameValueCollection();
                }
                queryParams.Add(name, value);
            }
        }

        protected IList<T> GetObjectList<T>(JArray jsonArray)
        {
            // Null or empty arrays give null, not an empty list.
            if (jsonArray != null && jsonArray.Count > 0)
            {
                return jsonArray.Children<JObject>()
                                .Select((jobj) => jobj.ToObject<T>()).ToList();
            }
            return null;
        }

        #endregion
    }
}
