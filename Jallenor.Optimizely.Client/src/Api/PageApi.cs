using System.Collections.Specialized;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Jallenor.Optimizely.Client.Api.Helpers;
using Jallenor.Optimizely.Client.Data.Pages;
using Jallenor.Optimizely.Client.Http;
using Newtonsoft.Json.Linq;

namespace Jallenor.Optimizely.Client.Api
{
    /// <summary>
    /// Optimizely API Client for Pages.
    /// </summary>
    public class PageApi : BaseApi
    {
        /// <summary>
        /// Either argument may be null and is handed unchanged to the base class.
        /// </summary>
        public PageApi(string baseUrl = null, string personalToken = null) : base(baseUrl, personalToken)
        {
        }

        /// <summary>
        /// Performs the API call to the pages endpoint and returns the pages in the project.
        /// </summary>
        /// <param name="projectId">The project identifier.</param>
        /// <param name="perPage">The maximum number to return.</param>
        /// <param name="page">The page to start from.</param>
        /// <returns>The page list.</returns>
        public PageHelper ListPages(long projectId, int perPage = 0, int page = 0)
        {
            // Blocks on the async form and passes false so the wait does not need the caller's
            // captured context.
            return ListPagesAsync(projectId, perPage, page, false).Result;
        }

        /// <summary>
        /// Performs the API call to the pages endpoint and returns the pages in the project.
        /// </summary>
        /// <param name="projectId">The project identifier.</param>
        /// <param name="perPage">The maximum number to return (Pagination).</param>
        /// <param name="page">The page to start from (Pagination).</param>
        /// <param name="continueOnCapturedContext">if set to <c>true</c> [continue on captured context].</param>
        /// <returns>The page list.</returns>
        public async Task<PageHelper> ListPagesAsync(long projectId, int perPage = 0, int page = 0, bool continueOnCapturedContext = true)
        {
            // The collection starts as null and is passed by reference so AddQueryParam can create
            // and fill it.
            NameValueCollection qp = null;
            var pageHelper = new PageHelper();

            // project_id is always sent, even when it is 0 or negative, unlike the experiment
            // listing.
            AddQueryParam("project_id", projectId.ToString(), ref qp);
            // Paging values of 0 or less give an empty value, so the service's default paging
            // applies.
            AddQueryParam("per_page", (perPage > 0) ? perPage.ToString() : string.Empty, ref qp);
            AddQueryParam("page", (page > 0) ? page.ToString() : string.Empty, ref qp);
            var jArrayHelper = await HttpConnectionManager.PerformGetArrayAsync(CreateEndpoint("pages"), PersonalToken, qp, continueOnCapturedContext).ConfigureAwait(continueOnCapturedContext);

            pageHelper.Pages = GetObjectList<Page>(jArrayHelper.JArray);
            // The link values are kept so callers can request further pages.
            pageHelper.Link = jArrayHelper.Link;

            return pageHelper;
        }

        /// <summary>
        /// Performs the API call to the pages endpoint and returns the page corresponding to the page identifier.
        /// </summary>
        /// <param name="pageId">The page identifier.</param>
        /// <returns>The page details.</returns>
        public Page ReadPage(long pageId)
        {
            // Blocks on the async form and passes false so the wait does not need the caller's
            // captured context.
            return ReadPageAsync(pageId, false).Result;
        }

        /// <summary>
        /// Performs the asynchronous API call to the pages endpoint and returns the page corresponding to the page identifier.
        /// </summary>
        /// <param name="pageId">The page identifier.</param>
        /// <param name="continueOnCapturedContext">if set to <c>true</c> [continue on captured context].</param>
        /// <returns>The page details.</returns>
        public async Task<Page> ReadPageAsync(long pageId, bool continueOnCapturedContext = true)
        {
            var json = await HttpConnectionManager.PerformGetAsync(CreateEndpoint($"pages/{pageId}"), PersonalToken, null, continueOnCapturedContext).ConfigureAwait(continueOnCapturedContext);

            // A null response yields null rather than an exception.
            return json?.ToObject<Page>();
        }

        /// <summary>
        /// Performs the API call to the pages endpoint and creates a page based on the page data.
        /// </summary>
        /// <param name="page">The page.</param>
        /// <returns>The page details.</returns>
        public Page CreatePage(Page page)
        {
            // Blocks on the async form and passes false so the wait does not need the caller's
            // captured context.
            return CreatePageAsync(page, false).Result;
        }

        /// <summary>
        /// Performs the asynchronous API call to the pages endpoint and creates a page based on the page data.
        /// </summary>
        /// <param name="page">The page.</param>
        /// <param name="continueOnCapturedContext">if set to <c>true</c> [continue on captured context].</param>
        /// <returns>The page details.</returns>
        public async Task<Page> CreatePageAsync(Page page, bool continueOnCapturedContext = true)
        {
            // The page is the request body, and null is passed because no query parameters are
            // sent.
            var json = await HttpConnectionManager.PerformPostAsync(CreateEndpoint("pages"), PersonalToken, page, null, continueOnCapturedContext).ConfigureAwait(continueOnCapturedContext);

            return json?.ToObject<Page>();
        }

        /// <summary>
        /// Performs the API call to the pages endpoint and updates the page with the corresponding page identifier based on the page data.
        /// </summary>
        /// <param name="pageId">The page identifier.</param>
        /// <param name="page">The page.</param>
        /// <returns>The page details.</returns>
        public Page UpdatePage(long pageId, Page page)
        {
            // Blocks on the async form and passes false so the wait does not need the caller's
            // captured context.
            return UpdatePageAsync(pageId, page, false).Result;
        }

        /// <summary>
        /// Performs the asynchronous API call to the pages endpoint and updates the page with the corresponding page identifier based on the page data.
        /// </summary>
        /// <param name="pageId">The page identifier.</param>
        /// <param name="page">The page.</param>
        /// <param name="continueOnCapturedContext">if set to <c>true</c> [continue on captured context].</param>
        /// <returns>The page details.</returns>
        public async Task<Page> UpdatePageAsync(long pageId, Page page, bool continueOnCapturedContext = true)
        {
            // PATCH sends the page as the body to the page's own path, with no query parameters.
            var json = await HttpConnectionManager.PerformPatchAsync(CreateEndpoint($"pages/{pageId}"), PersonalToken, page, null, continueOnCapturedContext).ConfigureAwait(continueOnCapturedContext);

            return json?.ToObject<Page>();
        }

        /// <summary>
        /// Performs the API call to the pages endpoint and deletes the page corresponding to the page identifier.
        /// </summary>
        /// <param name="pageId">The page identifier.</param>
        /// <returns>The API response.</returns>
        public HttpResponseMessage DeletePage(long pageId)
        {
            // Blocks on the async form and passes false so the wait does not need the caller's
            // captured context.
            return DeletePageAsync(pageId, false).Result;
        }

        /// <summary>
        /// Performs the asynchronous API call to the pages endpoint and deletes the page corresponding to the page identifier.
        /// </summary>
        /// <param name="pageId">The page identifier.</param>
        /// <param name="continueOnCapturedContext">if set to <c>true</c> [continue on captured context].</param>
        /// <returns>The API response.</returns>
        public async Task<HttpResponseMessage> DeletePageAsync(long pageId, bool continueOnCapturedContext = true)
        {
            // Returns the raw response rather than parsed JSON, so the caller reads the status
            // itself.
            return await HttpConnectionManager.PerformDeleteAsync(CreateEndpoint($"pages/{pageId}"), PersonalToken, null, continueOnCapturedContext).ConfigureAwait(continueOnCapturedContext);
        }
    }
}
