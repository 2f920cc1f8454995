/*
 * Wraps the event endpoints of the same REST API: listing a project's events, reading one, and
 * creating, updating and deleting two kinds of event. In-page events are addressed under a page
 * path and custom events under a project path, so each write takes the matching parent id. As with
 * campaigns, every async method builds its endpoint and optional query and passes them with the
 * personal token to HttpConnectionManager. It then maps the JSON result. Each synchronous method
 * blocks on the async one with context capture switched off.
 */
using System.Threading.Tasks;
using Jallenor.Optimizely.Client.Api.Helpers;
using Jallenor.Optimizely.Client.Data.Events;
using Jallenor.Optimizely.Client.Http;
using System.Net.Http;

namespace Jallenor.Optimizely.Client.Api
{
    public class EventApi : BaseApi
    {
        public EventApi(string baseUrl = null, string personalToken = null) : base(baseUrl, personalToken) { }

        /// <summary>
        /// Blocks on Result with continueOnCapturedContext false, so the awaits inside resume on
        /// pool threads and never need the caller's blocked context to finish.
        /// </summary>
        public EventHelper ListEvents(long projectId, int perPage = 0, int page = 0, bool includeClassic = false)
            => ListEventsAsync(projectId, perPage, page, includeClassic, false).Result;
        /// <summary>
        /// Returns an EventHelper rather than a bare list, so the caller gets the Link value that
        /// came with the array alongside the mapped events.
        /// </summary>
        public async Task<EventHelper> ListEventsAsync(long projectId, int perPage = 0, int page = 0,
            bool includeClassic = false, bool continueOnCapturedContext = true)
        {
            System.Collections.Specialized.NameValueCollection queryParams = null;
            // Created before the request and filled only once the response has arrived.
            var eventHelper = new EventHelper();
            AddQueryParam("project_id",       projectId.ToString(), ref queryParams);
            // Unwanted filters go out as empty strings, not null: page 0 gives "" while page 3
            // gives "3", and includeClassic false gives "" while true gives "true".
            AddQueryParam("per_page",         perPage > 0 ? perPage.ToString() : string.Empty, ref queryParams);
            AddQueryParam("page",             page    > 0 ? page.ToString()    : string.Empty, ref queryParams);
            AddQueryParam("include_classic",  includeClassic ? "true" : string.Empty, ref queryParams);

            var jArray = await HttpConnectionManager.PerformGetArrayAsync(CreateEndpoint("events"),
                                                     PersonalToken,   queryParams, continueOnCapturedContext)
                                                    .ConfigureAwait(continueOnCapturedContext);
            // Events come from the array part and Link from the same response object, so both
            // describe the one page that was fetched.
            eventHelper.Events = GetObjectList<Data.Events.Event>(jArray.JArray);
            eventHelper.Link   = jArray.Link;
            return eventHelper;
        }

        public Data.Events.Event GetEventById(long eventId, bool includeClassic = false)
            => GetEventByIdAsync(eventId, includeClassic, false).Result;
        /// <summary>
        /// include_classic is sent on single reads too; a false flag goes as an empty value, just
        /// as in the listing.
        /// </summary>
        public async Task<Data.Events.Event> GetEventByIdAsync(long eventId,
            bool includeClassic = false, bool continueOnCapturedContext = true)
        {
            System.Collections.Specialized.NameValueCollection queryParams = null;
            AddQueryParam("include_classic",  includeClassic ? "true" : string.Empty, ref queryParams);

            var jContent = await HttpConnectionManager.PerformGetAsync(CreateEndpoint($"events/{eventId}"), 
                                                        PersonalToken, queryParams, continueOnCapturedContext)
                                                      .ConfigureAwait(continueOnCapturedContext);
            // Yields null instead of throwing when the call returns no content.
            return jContent?.ToObject<Data.Events.Event>();
        }
        
        public InPageEvent CreateInPageEvent(long pageId, InPageEvent inPageEvent) 
            => CreateInPageEventAsync(pageId, inPageEvent, false).Result;
        /// <summary>
        /// In-page events are created under the page that owns them, so this takes a page id where
        /// custom events take a project id.
        /// </summary>
        public async Task<InPageEvent> CreateInPageEventAsync(long pageId, InPageEvent inPageEvent,
            bool continueOnCapturedContext = true)
        {
            var jContent = await HttpConnectionManager.PerformPostAsync(CreateEndpoint($"pages/{pageId}/events"),
                                                        PersonalToken, inPageEvent, null, continueOnCapturedContext)
                                                      .ConfigureAwait(continueOnCapturedContext);
            return jContent?.ToObject<InPageEvent>();
        }
        
        public CustomEvent CreateCustomEvent(long projectId, CustomEvent customEvent)
            => CreateCustomEventAsync(projectId, customEvent, false).Result;
        /// <summary>
        /// Custom events hang off the project under custom_events, so the project id forms the path
        /// and no page id is involved.
        /// </summary>
        public async Task<CustomEvent> CreateCustomEventAsync(long projectId, CustomEvent customEvent,
            bool continueOnCapturedContext = true)
        {
            var jContent = await HttpConnectionManager.PerformPostAsync(CreateEndpoint($"projects/{projectId}/custom_events"),
                                                        PersonalToken, customEvent, null, continueOnCapturedContext)
                                                      .ConfigureAwait(continueOnCapturedContext);
            return jContent?.ToObject<CustomEvent>();
        }

        public InPageEvent UpdateInPageEvent(long pageId, long eventId, InPageEvent inPageEvent) 
            => UpdateInPageEventAsync(pageId, eventId, inPageEvent, false).Result;
        /// <summary>
        /// Both ids go into the path, parent page first, and the event body is sent by PATCH with
        /// no query parameters.
        /// </summary>
        public async Task<InPageEvent> UpdateInPageEventAsync(long pageId, long eventId, InPageEvent inPageEvent,
            bool continueOnCapturedContext = true)
        {
            var jContent = await HttpConnectionManager.PerformPatchAsync(CreateEndpoint($"pages/{pageId}/events/{eventId}"), 
                                                        PersonalToken, inPageEvent, null, continueOnCapturedContext)
                                                      .ConfigureAwait(continueOnCapturedContext);
            return jContent?.ToObject<InPageEvent>();
        }
        
        public CustomEvent UpdateCustomEvent(long projectId, long eventId, CustomEvent customEvent)
            => UpdateCustomEventAsync(projectId, eventId, customEvent, false).Result;
        /// <summary>
        /// Mirrors the in-page update but uses the project-scoped custom_events path, so the
        /// project id must be the event's own project.
        /// </summary>
        public async Task<CustomEvent> UpdateCustomEventAsync(long projectId, long eventId, CustomEvent customEvent,
            bool continueOnCapturedContext = true)
        {
            var jContent = await HttpConnectionManager.PerformPatchAsync(CreateEndpoint($"projects/{projectId}/custom_events/{eventId}"), 
                                                        PersonalToken, customEvent, null, continueOnCapturedContext)
                                                      .ConfigureAwait(continueOnCapturedContext);
            return jContent?.ToObject<CustomEvent>();
        }

        public HttpResponseMessage DeleteInPageEvent(long pageId, long eventId) 
            => DeleteInPageEventAsync(pageId, eventId, false).Result;
        /// <summary>
        /// Deletes return the raw HttpResponseMessage unmapped, leaving status checks to the
        /// caller; the in-page and custom forms differ only in the path they build.
        /// </summary>
        public async Task<HttpResponseMessage> DeleteInPageEventAsync(long pageId, long eventId,
            bool continueOnCapturedContext = true) =>
                await HttpConnectionManager.PerformDeleteAsync(CreateEndpoint($"pages/{pageId}/events/{eventId}"),
                                                                PersonalToken, null, continueOnCapturedContext)
                                           .ConfigureAwait(continueOnCapturedContext);

        public HttpResponseMessage DeleteCustomEvent(long projectId, long eventId)
            => DeleteCustomEventAsync(projectId, eventId, false).Result;
        /// <summary>
        /// Same shape as the in-page delete, with the project-scoped custom_events path and no
        /// query parameters.
        /// </summary>
        public async Task<HttpResponseMessage> DeleteCustomEventAsync(long projectId, long eventId,
            bool continueOnCapturedContext = true) =>
                await HttpConnectionManager.PerformDeleteAsync(CreateEndpoint($"projects/{projectId}/custom_events/{eventId}"),
                                                               PersonalToken, null, continueOnCapturedContext)
                                           .ConfigureAwait(continueOnCapturedContext);
    }
}
