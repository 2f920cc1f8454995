/*
 * Covers the parts that need no API server: the licence check and its message, the cache-key
 * store, the cache handler, the add-on routes with their authorization filters, and licence XML
 * serialization. Authorize reproduces MVC's authorization step outside a real request. It builds
 * an HttpContext with a chosen principal, collects the action's filters from the registered
 * providers and runs them in order until one sets a result.
 */
using EPiServer.Framework.Initialization;
using Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Business;
using Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Business.DynamicDataStore;
using Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Business.Initialization;
using Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Controllers;
using Jallenor.Licensing.Common.LicenseData;
using Jallenor.Licensing.Common.Util;
using System;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using System.Xml;
using Xunit;

namespace Jallenor.Tests
{
    public class FoundationTests : StandInTest
    {
        [Fact]
        public void LicenceCheckRefusesWithoutASignedLicenceAndMapsToTheActivationMessage()
        {
            // The check is expected to refuse in the same way before this file exists and after an
            // unsigned licence is written here.
            var path = Path.Combine(Environment.CurrentDirectory, "App_Data", "no-licence.lic");
            Assert.False(File.Exists(path));
            AssertRefused();

            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "<License><Name>Someone</Name><ModuleAssemblyName>Jallenor.Episerver.Addons.EpiserverOptimizelyPlus</ModuleAssemblyName></License>");
            AssertRefused();
        }

        private static void AssertRefused()
        {
            // The refusal is an exception raised from the licensing client assembly, and its
            // message maps to the activation text.
            var ex = Assert.ThrowsAny<Exception>(() => OptimizelyBusiness.ValidateStatusLicense());
            Assert.Equal("Jallenor.Licensing.Client", ex.Source);
            Assert.Equal("It looks like you have not activated your product yet", OptimizelyBusiness.GetMessageErrorLicense(ex.Message));
        }

        [Fact]
        public void CacheKeysAreMergedClearedAndRemovedByProject()
        {
            // With nothing stored, ClearCache returns null.
            Assert.Null(new ConfigOptimizelyIntegrationController().ClearCache());
            new CacheKeyDds("a_1").Save(false);
            new CacheKeyDds("b_12").Save(false);
            // Saving a_1 again leaves one a_1, placed after b_12, so the stored list is b_12 then
            // a_1.
            new CacheKeyDds("a_1").Save(false);
            Assert.Equal(new[] { "b_12", "a_1" }, CacheKeyDds.GetCacheKeysDdds().KeysCache);

            var stored = CacheKeyDds.GetCacheKeysDdds();
            // Removing project 12 drops b_12 and keeps a_1, and a fresh read shows that the change
            // was stored.
            stored.RemoveKeyCacheProject(12);
            Assert.Equal(new[] { "a_1" }, CacheKeyDds.GetCacheKeysDdds().KeysCache);

            // Save(true) empties the stored list instead of merging into it.
            CacheKeyDds.GetCacheKeysDdds().Save(true);
            Assert.Empty(CacheKeyDds.GetCacheKeysDdds().KeysCache);
        }

        [Fact]
        public void CacheHandlerKeepsAnItemUntilAForcedRefreshAndMarksMissingData()
        {
            var calls = 0;
            // load counts its runs, so the returned value shows whether it ran. The second Get
            // returns value1 from the cache, and a fourth argument of true forces a reload, giving
            // value2.
            Func<string> load = () => "value" + ++calls;
            Assert.Equal("value1", CacheHandler.Get("test-key", load));
            Assert.Equal("value1", CacheHandler.Get("test-key", load));
            Assert.Equal("value2", CacheHandler.Get("test-key", load, false, true));

            // With the third argument true, a null load is stored as the marker nullData. A later
            // Get then returns null for that key even though load would give value3.
            Assert.Null(CacheHandler.Get<string>("test-null", () => null, true));
            Assert.Equal("nullData", CacheHandler.GetValue("test-null"));
            Assert.Null(CacheHandler.Get("test-null", load, true));
            // The handler's cache outlives the test, so both keys are removed.
            CacheHandler.DeleteForKey("test-key");
            CacheHandler.DeleteForKey("test-null");
        }

        [Fact]
        public void RoutesReachTheAddOnControllersWhoseActionsAdmitAdministrators()
        {
            // Registering the add-on routes lets the two paths below resolve to their controllers.
            new CustomRouteInitialization().Initialize(new InitializationEngine());

            Assert.Equal("ConfigOptimizelyIntegration", ControllerFor("/ConfigOptimizelyIntegration/SaveConfiguration"));
            Assert.Equal("OptimizelyIntegration", ControllerFor("/OptimizelyIntegration"));

            // Administrators pass ClearCache, while WebEditors get a 401 result on ClearCache and
            // SetWinner. GetResultNumberOfVisitsCriteria passes for a visitor who is not signed
            // in. SaveConfiguration throws because its anti-forgery filter finds no token in the
            // request.
            Assert.Null(Authorize(typeof(ConfigOptimizelyIntegrationController), "ClearCache", "Administrators"));
            Assert.IsType<HttpUnauthorizedResult>(Authorize(typeof(ConfigOptimizelyIntegrationController), "ClearCache", "WebEditors"));
            Assert.IsType<HttpUnauthorizedResult>(Authorize(typeof(OptimizelyIntegrationController), "SetWinner", "WebEditors"));
            Assert.Null(Authorize(typeof(OptimizelyIntegrationController), "GetResultNumberOfVisitsCriteria"));
            Assert.Throws<HttpAntiForgeryException>(() => Authorize(typeof(ConfigOptimizelyIntegrationController), "SaveConfiguration", "WebAdmins"));
        }

        private static object ControllerFor(string path)
        {
            return RouteTable.Routes.GetRouteData(new PathContext(path)).Values["controller"];
        }

        /// <summary>
        /// Runs the action's authorization filters, as MVC does before the action, for a user in
        /// the roles (no roles: a visitor who is not signed in); null when the request may go on.
        /// </summary>
        private static ActionResult Authorize(Type controllerType, string action, params string[] roles)
        {
            // An empty identity name makes the identity unauthenticated, which models a visitor
            // who is not signed in.
            var http = new HttpContext(new HttpRequest(string.Empty, "http://localhost/", string.Empty), new HttpResponse(TextWriter.Null))
            {
                User = new GenericPrincipal(new GenericIdentity(roles.Length > 0 ? "user" : string.Empty), roles)
            };
            var controllerContext = new ControllerContext(new HttpContextWrapper(http), new RouteData(), (ControllerBase)Activator.CreateInstance(controllerType));
            var actionDescriptor = new ReflectedActionDescriptor(controllerType.GetMethod(action), action, new ReflectedControllerDescriptor(controllerType));
            var context = new AuthorizationContext(controllerContext, actionDescriptor);
            // Filters that read HttpContext.Current see this context; the finally block resets it
            // so it does not carry into other tests.
            HttpContext.Current = http;
            try
            {
                foreach (var filter in FilterProviders.Providers.GetFilters(controllerContext, actionDescriptor).Select(item => item.Instance).OfType<IAuthorizationFilter>())
                {
                    filter.OnAuthorization(context);
                    // Stops at the first filter that sets a result, as MVC does.
                    if (context.Result != null)
                    {
                        break;
                    }
                }
                return context.Result;
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        [Fact]
        public void LicenceIsWrittenAsXmlWithoutSchemaNamespaces()
        {
            var document = new XmlDocument();
            XmlUtils.XmlSerializeLicense(new License { Name = "Someone", ModuleAssemblyName = "Module" }, document);
            var xml = XmlUtils.GetXmlString(document);

            // The licence serializes with License as the root element, a utf-8 XML declaration and
            // no xmlns attributes.
            Assert.Equal("License", document.DocumentElement.Name);
            Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-8\"?><License>", xml);
            Assert.Contains("<Name>Someone</Name>", xml);
            Assert.DoesNotContain("xmlns", xml);
        }
    }
}
