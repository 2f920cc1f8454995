/*
 * Static helpers that send authenticated GET, POST, PATCH and DELETE requests and turn the
 * responses into JSON. Each call first merges URL parameters into the endpoint's query through
 * AddParamsToUri. It then builds a fresh HttpClient through GetHttpClient, with a bearer token and
 * the optional timeout from ApiConfiguration, and disposes it when the call ends. POST and PATCH
 * serialize the body with null properties dropped. BuildResponseAsync throws on a non-success
 * status, returns null for 204 No Content and otherwise parses one JSON object. The array variant
 * repeats those checks inline and also keeps the Link header. No state is shared between calls.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Jallenor.Optimizely.Client.Api.Helpers;
using Jallenor.Optimizely.Client.Util;

namespace Jallenor.Optimizely.Client.Http
{
    internal class HttpConnectionManager
    {
        /// <summary>
        /// Returns null on 204 and throws HttpRequestException on any non-2xx status, through
        /// BuildResponseAsync.
        /// </summary>
        public static async Task<JObject> PerformGetAsync(Uri endpoint, string authToken, NameValueCollection urlParams = null,
            bool continueOnCapturedContext = true)
        {
            var uri = AddParamsToUri(endpoint, urlParams);

            using (var httpClient = GetHttpClient(uri, authToken))
            using (var response = await httpClient.GetAsync(uri).ConfigureAwait(continueOnCapturedContext))
            {
                return await BuildResponseAsync(response).ConfigureAwait(continueOnCapturedContext);
            }
        }

        public static async Task<JArrayHelper> PerformGetArrayAsync(Uri endpoint, string authToken,
            NameValueCollection urlParams = null, bool continueOnCapturedContext = true)
        {
            var uri = AddParamsToUri(endpoint, urlParams);

            using (var httpClient = GetHttpClient(uri, authToken))
            using (var response = await httpClient.GetAsync(uri).ConfigureAwait(continueOnCapturedContext))
            {
                // Throws HttpRequestException for any non-2xx status before the body is read.
                response.EnsureSuccessStatusCode();

                // A 204 response yields null, not an empty helper, so callers must handle a
                // missing result.
                if (response.StatusCode == HttpStatusCode.NoContent)
                    return null;

                var jsonResult =
                    await response.Content.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext);

                // JArray.Parse throws if the body is a JSON object rather than an array.
                var result = new JArrayHelper
                {
                    JArray = JArray.Parse(jsonResult),
                };

                // Header names are case-insensitive, so the key is matched against "LINK" ignoring
                // case. FirstOrDefault yields a default pair with a null key when nothing matches,
                // so the key is tested rather than the pair.
                var linksFound = response.Headers.FirstOrDefault(item => item.Key.Equals("LINK", StringComparison.OrdinalIgnoreCase));

                // Link receives every value of the header, not only the first.
                if (!string.IsNullOrEmpty(linksFound.Key))
                    result.Link = linksFound.Value;

                return result;
            }
        }

        public static async Task<HttpResponseMessage> PerformDeleteAsync(Uri endpoint, string authToken, NameValueCollection urlParams = null,
            bool continueOnCapturedContext = true)
        {
            var uri = AddParamsToUri(endpoint, urlParams);

            using (var httpClient = GetHttpClient(uri, authToken))
            using (var response = await httpClient.DeleteAsync(uri).ConfigureAwait(continueOnCapturedContext))
            {
                // The status is not checked, so callers see error codes as a response rather than
                // as an exception.
                return response;
            }
        }

        public static async Task<JObject> PerformPostAsync<T>(Uri endpoint, string authToken, T body, NameValueCollection urlParams = null,
            bool continueOnCapturedContext = true)
        {
            var uri = AddParamsToUri(endpoint, urlParams);

            using (var httpClient = GetHttpClient(uri, authToken))
            {
                // NullValueHandling.Ignore omits null properties, so unset nullable model fields
                // are not sent. For example, a Project with only Name set serializes to
                // {"name":"..."}.
                var content = JsonConvert.SerializeObject(body, Formatting.None,
                    new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

                using (var contentBody = new StringContent(content, Encoding.UTF8, "application/json"))
                {
                    using (var response = await httpClient.PostAsync(uri, contentBody).ConfigureAwait(continueOnCapturedContext))
                    {
                        return await BuildResponseAsync(response).ConfigureAwait(continueOnCapturedContext);
                    }
                }
            }
        }

        public static async Task<JObject> PerformPatchAsync<T>(Uri endpoint, string authToken, T body, NameValueCollection urlParams = null,
            bool continueOnCapturedContext = true)
        {
            var uri = AddParamsToUri(endpoint, urlParams);

            using (var httpClient = GetHttpClient(uri, authToken))
            {
                var content = JsonConvert.SerializeObject(body, Formatting.None,
                    new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

                using (var stringContent = new StringContent(content, Encoding.UTF8, "application/json"))
                {
                    // HttpClient on .NET Framework offers no PatchAsync, so the request message is
                    // built by hand with a custom HttpMethod.
                    var patchRequest = new HttpRequestMessage(new HttpMethod("PATCH"), uri)
                    {
                        Content = stringContent
                    };

                    using (var response = await httpClient.SendAsync(patchRequest).ConfigureAwait(continueOnCapturedContext))
                    {
                        return await BuildResponseAsync(response).ConfigureAwait(continueOnCapturedContext);
                    }
                }
            }
        }

        private static async Task<JObject> BuildResponseAsync(HttpResponseMessage response)
        {
            // Any non-success status throws here, so an error body is never parsed or returned.
            response.EnsureSuccessStatusCode();

            if (response.StatusCode == HttpStatusCode.NoContent)
                return null;

            var jsonResult = await response.Content.ReadAsStringAsync();
            // JObject.Parse throws when the body is not a single JSON object, for example an
            // array, which is why arrays go through PerformGetArrayAsync.
            return JObject.Parse(jsonResult);
        }

        private static Uri AddParamsToUri(Uri endpoint, NameValueCollection urlParams)
        {
            var uriBuilder = new UriBuilder(endpoint);

            // With null or empty parameters the endpoint is returned unchanged, including any
            // query it already has.
            if (urlParams != null && urlParams.Count > 0)
            {
                // Each key expands to one pair per value, so a key with the values a and b yields
                // k=a&k=b. Both key and value are URL-encoded, so a space becomes +.
                var parameters =
                    urlParams
                        .AllKeys
                        .SelectMany(k =>
                            urlParams
                                .GetValues(k)
                                .Select(v => $"{System.Web.HttpUtility.UrlEncode(k)}={System.Web.HttpUtility.UrlEncode(v)}"))
                        .ToArray();

                // Setting Query replaces any query string already on the endpoint.
                uriBuilder.Query = string.Join("&", parameters);
            }

            return uriBuilder.Uri;
        }

        private static HttpClient GetHttpClient(Uri endpoint, string authToken)
        {
            // The true argument makes the client dispose the handler along with itself.
            var result = new HttpClient(new WebRequestHandler(), true)
            {
                BaseAddress = endpoint,
            };

            // Every request sent by this client carries the token in a bearer Authorization
            // header.
            result.DefaultRequestHeaders.Add("Authorization", $"Bearer {authToken}");

            var timeoutResponse = ApiConfiguration.TimeOutResponse;

            DateTime parsedDate;

            // The setting is parsed as minutes and seconds, so "01:30" gives a 90-second timeout,
            // with 59:59 as the largest possible value. An empty or unparseable value leaves
            // HttpClient's default of 100 seconds.
            if (!string.IsNullOrEmpty(timeoutResponse)
                && DateTime.TryParseExact(timeoutResponse, "mm:ss", System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.None, out parsedDate))
            {
                // TimeOfDay drops the date part, which TryParseExact fills with today's date when
                // the format has no date fields.
                result.Timeout = parsedDate.TimeOfDay;
            }

            return result;
        }
    }
}
