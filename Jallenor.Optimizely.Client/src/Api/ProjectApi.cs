using System.Collections.Specialized;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Jallenor.Optimizely.Client.Api.Helpers;
using Jallenor.Optimizely.Client.Data.Projects;
using Jallenor.Optimizely.Client.Http;
using Newtonsoft.Json.Linq;

namespace Jallenor.Optimizely.Client.Api
{
    /// <summary>
    /// Optimizely API Client for Projects.
    /// </summary>
    public class ProjectApi : BaseApi
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectApi" /> class.
        /// </summary>
        /// <param name="baseUrl">The base URL.</param>
        /// <param name="personalToken">The personal token.</param>
        public ProjectApi(string baseUrl = null, string personalToken = null) : base(baseUrl, personalToken)
        {
        }
        #endregion

        /// <summary>
        /// Performs the API call to the projects endpoint and returns the list of projects.
        /// </summary>
        /// <param name="perPage">The maximum number to return (Pagination).</param>
        /// <param name="page">The page to start from (Pagination).</param>
        /// <returns>The project list.</returns>
        public ProjectHelper ListProjects(int perPage = 0, int page = 0)
        {
            // Blocks on the async form and passes false so the wait does not need the caller's
            // captured context.
            return ListProjectsAsync(perPage, page, false).Result;
        }

        /// <summary>
        /// Performs the API call to the projects endpoint and returns the list of projects.
        /// </summary>
        /// <param name="perPage">The maximum number to return (Pagination).</param>
        /// <param name="page">The page to start from (Pagination).</param>
        /// <param name="continueOnCapturedContext">if set to <c>true</c> [continue on captured context].</param>
        /// <returns>The project list.</returns>
        public async Task<ProjectHelper> ListProjectsAsync(int perPage = 0, int page = 0, bool continueOnCapturedContext = true)
        {
            // The collection starts as null and is passed by reference so AddQueryParam can create
            // and fill it.
            NameValueCollection qp = null;
            var projectHelper = new ProjectHelper();

            // Paging values of 0 or less pass null as the value here, where the other listings
            // pass an empty string.
            AddQueryParam("per_page", perPage > 0 ? perPage.ToString() : null, ref qp);
            AddQueryParam("page", page > 0 ? page.ToString() : null, ref qp);

            // No filter identifier is sent; only the paging values can narrow the listing.
            var jArrayHelper = await HttpConnectionManager.PerformGetArrayAsync(CreateEndpoint("projects"), PersonalToken, qp, continueOnCapturedContext).ConfigureAwait(continueOnCapturedContext);

            projectHelper.Projects = GetObjectList<Project>(jArrayHelper.JArray);
            // The link values are kept so callers can request further pages.
            projectHelper.Link = jArrayHelper.Link;

            return projectHelper;
        }

        /// <summary>
        /// Performs the API call to the projects endpoint and returns the specified project data.
        /// </summary>
        /// <param name="projectId">The project identifier.</param>
        /// <returns>Instance of the Project class populated with project data.</returns>
        public Project ReadProject(long projectId)
        {
            // Blocks on the async form and passes false so the wait does not need the caller's
            // captured context.
            return ReadProjectAsync(projectId, false).Result;
        }

        /// <summary>
        /// Performs the asynchronous API call to the projects endpoint and returns the specified project data.
        /// </summary>
        /// <param name="projectId">The project identifier.</param>
        /// <param name="continueOnCapturedContext">if set to <c>true</c> [continue on captured context].</param>
        /// <returns>Instance of the Project class populated with project data.</returns>
        public async Task<Project> ReadProjectAsync(long projectId, bool continueOnCapturedContext = true)
        {
            var json = await HttpConnectionManager.PerformGetAsync(CreateEndpoint($"projects/{projectId}"), PersonalToken, null, continueOnCapturedContext).ConfigureAwait(continueOnCapturedContext);

            // A null response yields null rather than an exception.
            return json?.ToObject<Project>();
        }

        /// <summary>
        /// Performs the API call to the projects endpoint and creates the project with the specified project data.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <returns>Instance of the Project class populated with project data.</returns>
        public Project CreateProject(Project project)
        {
            // Blocks on the async form and passes false so the wait does not need the caller's
            // captured context.
            return CreateProjectAsync(project, false).Result;
        }

        /// <summary>
        /// Performs the asynchronous API call to the projects endpoint and creates the project with the specified project data.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="continueOnCapturedContext">if set to <c>true</c> [continue on captured context].</param>
        /// <returns>Instance of the Project class populated with project data.</returns>
        public async Task<Project> CreateProjectAsync(Project project, bool continueOnCapturedContext = true)
        {
            // The body type is given explicitly as Project, and null is passed because no query
            // parameters are sent.
            var json = await HttpConnectionManager.PerformPostAsync<Project>(CreateEndpoint("projects"), PersonalToken, project, null, continueOnCapturedContext).ConfigureAwait(continueOnCapturedContext);

            return json?.ToObject<Project>();
        }

        /// <summary>
        /// Performs the API call to the projects endpoint and updates the project specified with the project data.
        /// </summary>
        /// <param name="projectId">The project identifier.</param>
        /// <param name="project">The project.</param>
        /// <returns>Instance of the Project class populated with project data.</returns>
        public Project UpdateProject(long projectId, Project project)
        {
            // Blocks on the async form and passes false so the wait does not need the caller's
            // captured context.
            return UpdateProjectAsync(projectId, project, false).Result;
        }

        /// <summary>
        /// Performs the asynchronous API call to the projects endpoint and updates the project specified with the project data.
        /// </summary>
        /// <param name="projectId">The project identifier.</param>
        /// <param name="project">The project.</param>
        /// <param name="continueOnCapturedContext">if set to <c>true</c> [continue on captured context].</param>
        /// <returns>Instance of the Project class populated with project data.</returns>
        public async Task<Project> UpdateProjectAsync(long projectId, Project project, bool continueOnCapturedContext = true)
        {
            // PATCH sends the project as the body to the project's own path, with no query
            // parameters.
            var json = await HttpConnectionManager.PerformPatchAsync(CreateEndpoint($"projects/{projectId}"), PersonalToken, project, null, continueOnCapturedContext).ConfigureAwait(continueOnCapturedContext);

            return json?.ToObject<Project>();
        }
    }
}
