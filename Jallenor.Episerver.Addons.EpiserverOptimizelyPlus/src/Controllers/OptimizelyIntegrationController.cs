/*
 * Serves the JSON endpoints behind an admin dashboard gadget that links CMS content to Optimizely
 * experiments. Nearly every action first calls OptimizelyBusiness.ValidateStatusLicense. It then
 * reads through an IOptimizelyStore, or calls the Optimizely client APIs with the personal token
 * from the stored integration configuration, and returns the result as JSON. Exceptions inside the
 * actions go to WriteErrorLog, which logs the whole inner-exception chain and turns it into a JSON
 * error object. SaveExperiment and SetWinner also publish OptimizelyBlock content: the first
 * stores a new experiment's id on a block, and the second writes a variation's HTML into blocks.
 */
using Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Business;
using Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Business.DynamicDataStore;
using Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Business.Optimizely;
using Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Models.Blocks;
using Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Models.Optimizely;
using EPiServer;
using EPiServer.Cms.Shell.ViewComposition;
using EPiServer.Core;
using EPiServer.DataAccess;
using EPiServer.Logging;
using EPiServer.Personalization.VisitorGroups;
using EPiServer.ServiceLocation;
using EPiServer.Web;
using EPiServer.Web.Routing;
using Jallenor.Optimizely.Client.Api;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Controllers
{
    /// <summary>
    /// Access is limited to the Administrators and WebAdmins roles, and the controller is
    /// registered as an iframe dashboard component at this controller's route.
    /// GetResultNumberOfVisitsCriteria opts out of the role check with AllowAnonymous.
    /// </summary>
    [Authorize(Roles = "Administrators,WebAdmins"), IFrameComponent(Title = "Episerver Optimizely Plus", Url = "~/OptimizelyIntegration", Categories = "cms", AllowedRoles = "Administrators,WebAdmins", ReloadOnContextChange = true, KeepUrlOnContextChange = true, PlugInAreas = "/episerver/shell/dashboard")]
    public class OptimizelyIntegrationController : Controller
    {
        /// <summary>
        /// Used by WriteErrorLog and ProcessInnerExceptions on every error path.
        /// </summary>
        readonly ILogger _log = LogManager.GetLogger();

        /// <summary>
        /// Renders the gadget view with a new, unpopulated model; no license check is made here.
        /// </summary>
        public ActionResult Index()
        {
            OptimizelyIntegrationModel oModel = new OptimizelyIntegrationModel();

            return View(oModel);
        }

        #region Handle Expceptions

        /// <summary>
        /// This is the common catch handler for the actions. It returns a JSON result with Success
        /// false and does not set an HTTP error status, so callers have to read the payload to
        /// detect failure.
        /// </summary>
        private ActionResult WriteErrorLog(Exception ex)
        {
            _log.Error(string.Format("Error detail:{0}", ex.Message));
            // Nested causes are logged after the top-level message, so the log shows the chain
            // outermost first.
            ProcessInnerExceptions(ex.InnerException);

            // Exceptions whose Source is the licensing client are reported differently. They carry
            // the description, comments and upsell link that GetMessageErrorLicense derives from
            // the message, and IsLicenseError is set to true.
            if (ex.Source.Equals("Jallenor.Licensing.Client"))
            {
                string description;
                string comments;
                string upsellLink;

                OptimizelyBusiness.GetMessageErrorLicense(ex.Message, out description, out comments, out upsellLink);

                return Json(new { Success = false, IsLicenseError = true, Description = description, Comments = comments, UpsellLink = upsellLink },
                    JsonRequestBehavior.AllowGet);
            }
             
            // StatusCode 400 is only a field in the payload; the response status itself is left
            // unchanged.
            return Json(new { Success = false, IsLicenseError = false, ErrorMessage = ex.Message, StatusCode = 400 }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Recurses down InnerException until it reaches null, writing one log line per level below
        /// the top-level exception. An exception with two nested causes therefore yields two lines
        /// here.
        /// </summary>
        private void ProcessInnerExceptions(Exception ex)
        {
            if (ex != null)
            {
                _log.Error(string.Format("Error detail inner:{0}", ex.Message));
                ProcessInnerExceptions(ex.InnerException);
            }
        }

        #endregion

        #region Actions

        /// <summary>
        /// A fresh store instance is created for each call, so the actions share no store object
        /// between requests.
        /// </summary>
        private IOptimizelyStore GetOptimizelyStore()
        {
            return new OptimizelyDdsStore();
        }

        /// <summary>
        /// Loads the block by id, replaces its Content with the change's HTML and publishes it. The
        /// edit is made on a writable clone because content returned by the repository is
        /// read-only.
        /// </summary>
        private void SaveWinner(int referenceIdNumber, IContentRepository contentRepository, Optimizely.Client.Data.Common.Change changeItem)
        {
            var reference = new ContentReference(referenceIdNumber);

            var block = (OptimizelyBlock)contentRepository
                .Get<OptimizelyBlock>(reference).CreateWritableClone();

            block.Content = new XhtmlString(changeItem.Attributes.Html);

            contentRepository.Save(block, SaveAction.Publish);
        }

        /// <summary>
        /// Unlike the loaders below, this one passes the nullable forceRefreshCache and the tab
        /// name to the store unchanged.
        /// </summary>
        public ActionResult GetInitialData(long? projectId, string tab, bool? forceRefreshCache)
        {
            try
            {
                OptimizelyBusiness.ValidateStatusLicense();
                IOptimizelyStore optimizelyStore = GetOptimizelyStore();
                List<OptimizelyProjectExperimentModel> lstProjectResult = optimizelyStore.GetInitialData(projectId, tab, forceRefreshCache);
                return Json(lstProjectResult, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return WriteErrorLog(ex);
            }
        }

        /// <summary>
        /// Visitor groups come from OptimizelyBusiness rather than the store, so there is no
        /// refresh flag.
        /// </summary>
        public ActionResult GetListVisitorGroups()
        {
            try
            {
                OptimizelyBusiness.ValidateStatusLicense();
                List<OptimizelyVisitorGroupItemModel> lstVisitorGroup = OptimizelyBusiness.GetListVisitorGroups();
                return Json(lstVisitorGroup, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return WriteErrorLog(ex);
            }
        }

        public ActionResult GetExperimentsProject(long projectId, bool? forceRefreshCache)
        {
            try
            {
                OptimizelyBusiness.ValidateStatusLicense();
                List<OptimizelyExperimentModel> lstProjectResult = null;
                IOptimizelyStore optimizelyStore = GetOptimizelyStore();
                // A missing forceRefreshCache is passed as false. The pages, events, audiences and
                // experiment loaders below use the same mapping.
                lstProjectResult = optimizelyStore.ProcessExperiments(projectId, forceRefreshCache.HasValue ? forceRefreshCache.Value : false);
                return Json(lstProjectResult, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return WriteErrorLog(ex);
            }
        }

        public ActionResult GetPagesProject(long projectId, bool? forceRefreshCache)
        {
            try
            {
                OptimizelyBusiness.ValidateStatusLicense();
                IOptimizelyStore optimizelyStore = GetOptimizelyStore();
                List<OptimizelyPageModel> lstPages = optimizelyStore.ProcessPages(projectId, forceRefreshCache.HasValue ? forceRefreshCache.Value : false);
                return Json(lstPages, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return WriteErrorLog(ex);
            }
        }

        public ActionResult GetEventsProject(long projectId, bool? forceRefreshCache)
        {
            try
            {
                OptimizelyBusiness.ValidateStatusLicense();
                List<OptimizelyEventTypeModel> lstProjectResult = GetOptimizelyStore().ProcessEvent(projectId, forceRefreshCache.HasValue ? forceRefreshCache.Value : false);
                return Json(lstProjectResult, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return WriteErrorLog(ex);
            }
        }

        public ActionResult GetAudienceProject(long projectId, bool? forceRefreshCache)
        {
            try
            {
                OptimizelyBusiness.ValidateStatusLicense();
                List<OptimizelyAudienceModel> lstProjectResult = GetOptimizelyStore().ProcessAudiences(projectId, forceRefreshCache.HasValue ? forceRefreshCache.Value : false);
                return Json(lstProjectResult, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return WriteErrorLog(ex);
            }
        }

        /// <summary>
        /// Loads one experiment by id; the result is a single model, not a list.
        /// </summary>
        public ActionResult GetInformationExperiment(long experimentId, bool? forceRefreshCache)
        {
            try
            {
                OptimizelyBusiness.ValidateStatusLicense();
                OptimizelyExperimentModel lstProjectResult = GetOptimizelyStore().GetExperiment(experimentId, forceRefreshCache.HasValue ? forceRefreshCache.Value : false);
                return Json(lstProjectResult, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return WriteErrorLog(ex);
            }
        }

        /// <summary>
        /// Collects the blocks placed in any content area of the given page and returns each one's
        /// content id and name. A page without matching items yields an empty list.
        /// </summary>
        public ActionResult GetBlockListByPage(int pageReferenceId)
        {
            try
            {
                OptimizelyBusiness.ValidateStatusLicense();
                List<OptimizelyBlockItemModel> oList = new List<OptimizelyBlockItemModel>();
                var contentLocator = ServiceLocator.Current.GetInstance<IContentRepository>();
                ContentReference refPage = new ContentReference(pageReferenceId);
                var currentPage = contentLocator.Get<PageData>(refPage);
                if (currentPage != null)
                {

                    // Content areas are found by the simple name of each property's value type, so
                    // every ContentArea property on the page is scanned, whatever the property is
                    // called.
                    IEnumerable<PropertyData> areas = currentPage.Property.Where(item => item.PropertyValueType.Name == "ContentArea");

                    if (areas != null)
                    {
                        foreach (var area in areas)
                        {
                            var cArea = area.Value as ContentArea;

                            if (cArea != null && cArea.Items != null)
                            {
                                foreach (var item in cArea.Items)
                                {
                                    // Items are matched by comparing the runtime type name of the
                                    // loaded content as a string, not by a type check. Items of
                                    // any other type are skipped.
                                    if (item.GetContent().GetType().Name.Equals("OptimizelyBlockProxy"))
                                    {
                                        OptimizelyBlockItemModel oItem = new OptimizelyBlockItemModel()
                                        {
                                            Id = item.ContentLink.ID,
                                            Name = item.GetContent().Name
                                        };
                                        oList.Add(oItem);
                                    }
                                }
                            }
                        }
                    }
                }

                return Json(oList, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return WriteErrorLog(ex);
            }
        }

        /// <summary>
        /// Publishes the chosen variation into the CMS. For each change of that variation, the
        /// block id is read from the change's CssSelector, the change's HTML is saved into that
        /// block, and the experiment is deleted in Optimizely.
        /// </summary>
        [System.Web.Mvc.HttpPost()]
        public ActionResult SetWinner(long? projectId, long? experimentId, long? variationId)
        {
            string blockIdString = "";
            // Reset before each parse, because it is shared across all changes of the variation.
            int blockIdNumber = 0;
            ConfigOptimizelyIntegrationDds config;
            IContentRepository contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();

            try
            {
                OptimizelyBusiness.ValidateStatusLicense();
                // Without a stored configuration, nothing is changed and the action still returns
                // true.
                config = ConfigOptimizelyIntegrationDds.GetOptimizelyIntegrationConfiguration();
                if (config != null)
                {
                    string personalToken = config.PersonalToken;
                    var helper = new ExperimentApi(null, personalToken);

                    // experimentId and variationId are read with .Value, so a missing value throws
                    // and the catch converts it into error JSON.
                    var experiment = helper.ReadExperiment(experimentId.Value);

                    var variation = experiment.Variations.FirstOrDefault(item => item.VariationId == variationId.Value);                   


                    // An unknown variation id leaves variation null; nothing is saved, and the
                    // result is still true.
                    if (variation != null)
                    {
                        
                        foreach (var action in variation.Actions)
                        {
                            foreach (var change in action.Changes)
                            {
                                // Only changes that have a CSS selector are processed. Removing
                                // the .OptimizelyKey text leaves the block id in front, so
                                // ".OptimizelyKey123" becomes "123" and parses directly.
                                if (change.CssSelector != null)
                                {
                                    blockIdString = change.CssSelector.Replace(".OptimizelyKey", "");
                                    blockIdNumber = 0;

                                    if (int.TryParse(blockIdString, out blockIdNumber))
                                    {
                                        SaveWinner(blockIdNumber, contentRepository, change);
                                        // The delete call follows each saved block, so a variation
                                        // whose changes map to several blocks issues several
                                        // delete calls.
                                        helper.DeleteExperiment(experimentId.Value);
                                    }
                                    else
                                    {
                                        // A selector with a child combinator is cut at the first
                                        // '>'. For example, "45 > p" has '>' at index 3, and "45 "
                                        // is trimmed to 45. Without a '>', the first space is used
                                        // instead, so "45 div" also yields 45. A selector that
                                        // fits none of these forms is skipped.
                                        int index = blockIdString.IndexOf(">");
                                        if (index != -1)
                                        {
                                            if (int.TryParse(blockIdString.Substring(0, index).Trim(), out blockIdNumber))
                                            {
                                                SaveWinner(blockIdNumber, contentRepository, change);
                                                helper.DeleteExperiment(experimentId.Value);
                                            }
                                        }
                                        else if ((index = blockIdString.IndexOf(" ")) != -1 && int.TryParse(blockIdString.Substring(0, index).Trim(), out blockIdNumber))
                                        {
                                            SaveWinner(blockIdNumber, contentRepository, change);
                                            helper.DeleteExperiment(experimentId.Value);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // True only means the request completed, not that any block was updated.
                return Json(true, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return WriteErrorLog(ex);
            }
        }

        
        /// <summary>
        /// Returns the store's project list as JSON.
        /// </summary>
        public ActionResult GetListAllProjects()
        {
            try
            {
                OptimizelyBusiness.ValidateStatusLicense();
                List<OptimizelyProjectModel> lstProjectResult = GetOptimizelyStore().GetListAllProjects();
                return Json(lstProjectResult, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return WriteErrorLog(ex);
            }
        }

        /// <summary>
        /// Tests the current principal against a visitor group. This action has no role requirement
        /// and no license check, so anonymous visitors can post to it.
        /// </summary>
        [System.Web.Mvc.AllowAnonymous, System.Web.Mvc.HttpPost()]
        public ActionResult GetResultNumberOfVisitsCriteria(Guid? visitorGroupId)
        {
            try
            {
                VisitorGroupHelper visitorGroup = new VisitorGroupHelper();
                IVisitorGroupRepository visitorGroupRepository = ServiceLocator.Current.GetInstance<IVisitorGroupRepository>();
                // The group is found by id in the full repository list and then tested by name. If
                // no group has that id, reading its Name throws and the catch returns error JSON.
                var oVisitorGroup = visitorGroupRepository.List().FirstOrDefault(item => item.Id == visitorGroupId);

                bool criteria = visitorGroup.IsPrincipalInGroup(EPiServer.Security.PrincipalInfo.CurrentPrincipal, oVisitorGroup.Name);

                return Json(criteria, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return WriteErrorLog(ex);
            }
        }

        /// <summary>
        /// Looks up the visitor group by id and passes it, together with the stored configuration,
        /// the result and any existing audience id, to OptimizelyBusiness.SaveAudience. True is
        /// returned once that call finishes without throwing.
        /// </summary>
        [System.Web.Mvc.HttpPost()]
        public ActionResult SaveAudience(long projectId, Guid? visitorGroupId, int? result, long? audienceId)
        {
            try
            {
                OptimizelyBusiness.ValidateStatusLicense();
                IVisitorGroupRepository visitorGroupRepository = ServiceLocator.Current.GetInstance<IVisitorGroupRepository>();

                var oVisitorGroup = visitorGroupRepository.List().FirstOrDefault(item => item.Id == visitorGroupId);

                ConfigOptimizelyIntegrationDds config = ConfigOptimizelyIntegrationDds.GetOptimizelyIntegrationConfiguration();

                OptimizelyBusiness.SaveAudience(projectId, oVisitorGroup, config, result, audienceId);

                return Json(true, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return WriteErrorLog(ex);
            }
        }

        [System.Web.Mvc.HttpPost()]
        public ActionResult CheckNameAudience(long projectId, string nameAudience)
        {
            try
            {
                OptimizelyBusiness.ValidateStatusLicense();
                // The reply is -1 when there is no configuration or no audience has that name;
                // otherwise it is the matching audience's IdOriginal.
                long? audienceId = -1;
                ConfigOptimizelyIntegrationDds config = ConfigOptimizelyIntegrationDds.GetOptimizelyIntegrationConfiguration();
                if (config != null)
                {
                    var currentList = OptimizelyBusiness.GetlAllAudiencesAllStatesApiTotal(config.PersonalToken, projectId);
                    // string.Equals is exact and case-sensitive; with duplicates, the first match
                    // in the returned list wins.
                    var lstAudience = currentList.Where(item => item.Name.Equals(nameAudience)).FirstOrDefault();
                    if (lstAudience != null)
                    {
                        audienceId = lstAudience.IdOriginal;
                    }
                }

                return Json(audienceId, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return WriteErrorLog(ex);
            }
        }


        /// <summary>
        /// Saves the supplied event code through SetupCustomEventDds for the page. Without a page
        /// id, nothing is saved but Success is still true.
        /// </summary>
        [System.Web.Mvc.HttpPost()]
        public ActionResult SaveSetupCustomEvent(int? pageReferenceId, string code)
        {
            try
            {
                OptimizelyBusiness.ValidateStatusLicense();
                if (pageReferenceId.HasValue)
                {
                    var urlResolver = ServiceLocator.Current.GetInstance<UrlResolver>();
                    ContentReference refPage = new ContentReference(pageReferenceId.Value);
                    // The record holds the page's virtual path as resolved by UrlResolver, not its
                    // content id.
                    var virtualPath = urlResolver.GetVirtualPath(refPage);

                    var setupCustomEventDds = new SetupCustomEventDds(virtualPath.VirtualPath, code);
                    setupCustomEventDds.Save();
                }

                return Json(new { Success = true }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return WriteErrorLog(ex);
            }
        }

        /// <summary>
        /// Creates an A/B experiment for one block. It finds or creates the Optimizely page record
        /// for the page's absolute URL and creates a two-variation experiment on it. It then stores
        /// the experiment's name and id on the block, publishes the block, and drops the cached
        /// experiment list for the project.
        /// </summary>
        [System.Web.Mvc.HttpPost()]
        public ActionResult SaveExperiment(long? projectId, int? pageReferenceId, int? blockReferenceId, string experimentName)
        {
            try
            {
                OptimizelyBusiness.ValidateStatusLicense();
                // pageReferenceId is read with .Value, so a missing page id throws before any API
                // call and comes back as error JSON.
                PageReference refPage = new PageReference(pageReferenceId.Value);
                string experimentId = "";
                var contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
                ConfigOptimizelyIntegrationDds config = ConfigOptimizelyIntegrationDds.GetOptimizelyIntegrationConfiguration();
                if (config != null)
                {
                    string personalToken = config.PersonalToken;
                    // The absolute URL combines the site definition's SiteUrl with the page's
                    // relative URL resolved in ContextMode.Default. This is the string compared
                    // against each Optimizely page's EditUrl and used in the new page's condition.
                    SiteDefinition siteDefinition = ServiceLocator.Current.GetInstance<ISiteDefinitionResolver>().GetByContent(refPage, true, true);
                    string relativeUrl = UrlResolver.Current.GetUrl(refPage, null, new VirtualPathArguments { ContextMode = ContextMode.Default });
                    Uri url = new Uri(siteDefinition.SiteUrl, relativeUrl);
                    PageApi pagesApi = new PageApi(null, personalToken);
                    var lstPages = pagesApi.ListPages(projectId.Value, 0, 0);
                    Optimizely.Client.Data.Pages.Page oPage = null;
                    if (lstPages != null && lstPages.Pages != null)
                    {
                        // An existing page record is reused only if it is a single_url page of
                        // this project, is not archived, and its EditUrl matches the absolute URL
                        // string exactly.
                        oPage = lstPages.Pages.FirstOrDefault(item => item.PageType == "single_url" && item.EditUrl == url.ToString() && item.ProjectId == projectId.Value && !item.Archived == true);
                    }

                    if (oPage == null)
                    {
                        //Create page record
                        var pageInfo = contentRepository.Get<PageData>(refPage);
                        // A new page record targets just this URL, using a simple URL match
                        // condition built from the same absolute URL.
                        var newPage = new Optimizely.Client.Data.Pages.Page()
                        {
                            Name = pageInfo.Name,
                            PageType = "single_url",
                            EditUrl = url.ToString(),
                            ProjectId = projectId.Value,
                            Category = "other",
                            Archived = false,
                            Conditions = "[\"and\", [\"or\", {\"match_type\": \"simple\", \"type\": \"url\", \"value\": \"" + url + "\"}]]"
                        };

                        oPage = pagesApi.CreatePage(newPage);

                    }


                    var experimentsApi = new ExperimentApi(null, personalToken);
                    //Create experiment
                    var newExperiment = new Optimizely.Client.Data.Experiments.Experiment
                    {
                        ProjectId = projectId.Value,
                        Variations = new List<Optimizely.Client.Data.Common.Variation> {
                                new Optimizely.Client.Data.Common.Variation()
                                {
                                    // Both variations start unarchived, with equal weight and an
                                    // action on the same page record.
                                    Archived = false,
                                    Name = "Original",
                                    Weight = 5000,
                                    Actions = new List<Optimizely.Client.Data.Common.Action>
                                    {
                                        new Optimizely.Client.Data.Common.Action() { PageId = oPage.IdOriginal }
                                    }
                                },
                                new Optimizely.Client.Data.Common.Variation()
                                {
                                    Archived = false,
                                    Name = "Variation #1",
                                    Weight = 5000,
                                    Actions = new List<Optimizely.Client.Data.Common.Action>
                                    {
                                        new Optimizely.Client.Data.Common.Action() { PageId = oPage.IdOriginal }
                                    }
                                }
                            },
                        Metrics = new List<Optimizely.Client.Data.Common.Metric>
                            {
                                new Optimizely.Client.Data.Common.Metric
                                {
                                    // The single metric sums revenue per visitor.
                                    Aggregator = "sum",
                                    Scope = "visitor",
                                    Field = "revenue"
                                }
                            },
                        Name = experimentName,
                        Type = "a/b",
                        Status = "not_started"
                    };

                    var oExperiment = experimentsApi.CreateExperiment(newExperiment, Optimizely.Client.Api.Enums.StateAction.None);

                    // blockReferenceId is read with .Value here, after the experiment already
                    // exists. The block is edited on a writable clone because loaded content is
                    // read-only.
                    var contentReference = new ContentReference(blockReferenceId.Value);

                    var block = (OptimizelyBlock)contentRepository
                       .Get<OptimizelyBlock>(contentReference).CreateWritableClone();


                    block.ExperimentName = experimentName;
                    // The experiment's IdOriginal is stored as text; the same value is returned to
                    // the caller below.
                    block.ExperimentId = oExperiment.IdOriginal.ToString();
                    // ReferenceId holds the block's own content id as text.
                    block.ReferenceId = blockReferenceId.Value.ToString();


                    contentRepository.Save(block, SaveAction.Publish);

                    // Removes the cached experiment list for this token and project so that the
                    // next listing is rebuilt. For project 12 the key ends in "_12".
                    CacheHandler.DeleteForKey(string.Format("ListAllExperiments_{0}_{1}", personalToken, projectId));

                    experimentId = oExperiment.IdOriginal.ToString();
                }

                // With no stored configuration, nothing is created, ExperimentId is the empty
                // string, and Success is still true.
                return Json(new { Success = true, ExperimentId = experimentId }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return WriteErrorLog(ex);
            }
        }

        #endregion
    }
}
