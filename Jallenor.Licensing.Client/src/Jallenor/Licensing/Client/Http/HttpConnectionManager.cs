/*
 * Sends JSON requests to a licensing endpoint and turns the reply into a JObject. Each call builds
 * its own HttpClient over a WebRequestHandler, which is disposed along with the client. A GET
 * sends no body; a POST sends the caller's object serialized to JSON with null properties left
 * out. Both hand the response to one shared step that throws on a non-success status and parses
 * the body otherwise. A 204 No Content reply yields null, so callers must check for null.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Jallenor.Licensing.Client.Http
{
    internal class HttpConnectionManager
    {
        /// <summary>
        /// Passing false for continueOnCapturedContext stops these awaits from resuming on the
        /// caller's synchronization context, which matters when a caller blocks on .Result, as
        /// LicenseManager.ActivateLicense does.
        /// </summary>
        public async static Task<JObject> PerformGetAsync(Uri endpoint, bool continueOnCapturedContext = true)
        {
            using (var httpClient = GetHttpClient(endpoint))
            {
                using (var response = await httpClient.GetAsync(endpoint).ConfigureAwait(continueOnCapturedContext))
                {
                    return await BuildResponseAsync(response).ConfigureAwait(continueOnCapturedContext);
                }
            }
        }
        
        public async static Task<JObject> PerformPostAsync<T>(Uri endpoint, T body, bool continueOnCapturedContext = true)
        {
            using (var httpClient = GetHttpClient(endpoint))
            {
                var json = JsonConvert.SerializeObject(body, Formatting.None, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore });

                using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
                {
                    using (var response = await httpClient.PostAsync(endpoint, content).ConfigureAwait(continueOnCapturedContext))
                    {
                        return await BuildResponseAsync(response).ConfigureAwait(continueOnCapturedContext);
                    }
                }
            }
        }

        async static Task<JObject> BuildResponseAsync(HttpResponseMessage response)
        {
            // EnsureSuccessStatusCode throws HttpRequestException for any non-2xx status, so only
            // successful replies reach the parsing below.
            response.EnsureSuccessStatusCode();

            if (response.StatusCode != HttpStatusCode.NoContent)
            {
                string contentString = await response.Content.ReadAsStringAsync();
                // JObject.Parse requires the body to be a single JSON object; an array or an empty
                // body throws instead of returning null.
                return JObject.Parse(contentString);
            }

            return null;
        }
        
        static HttpClient GetHttpClient(Uri endpoint)
        {
            // The second argument is true, so disposing the client also disposes the handler.
            return new HttpClient(new WebRequestHandler(), true)
            {
                BaseAddress = endpoint
            };
        }
    }
}
