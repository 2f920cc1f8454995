using EPiServer.Framework.Initialization;
using Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Business;
using Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Business.DynamicDataStore;
using Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Business.Initialization;
using Jallenor.Licensing.Common.LicenseData;
using Jallenor.Licensing.Common.Util;
using System;
using System.IO;
using System.Web;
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
            var path = Path.Combine(Environment.CurrentDirectory, "App_Data", "no-licence.lic");
            Assert.False(File.Exists(path));
            AssertRefused();

            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "<License><Name>Someone</Name><ModuleAssemblyName>Jallenor.Episerver.Addons.EpiserverOptimizelyPlus</ModuleAssemblyName></License>");
            AssertRefused();
        }

        private static void AssertRefused()
        {
            var ex = Assert.ThrowsAny<Exception>(() => OptimizelyBusiness.ValidateStatusLicense());
            Assert.Equal("Jallenor.Licensing.Client", ex.Source);
            Assert.Equal("It looks like you have not activated your product yet", OptimizelyBusiness.GetMessageErrorLicense(ex.Message));
        }

        [Fact]
        public void CacheKeysAreMergedClearedAndRemovedByProject()
        {
            new CacheKeyDds("a_1").Save(false);
            new CacheKeyDds("b_12").Save(false);
            new CacheKeyDds("a_1").Save(false);
            Assert.Equal(new[] { "b_12", "a_1" }, CacheKeyDds.GetCacheKeysDdds().KeysCache);

            var stored = CacheKeyDds.GetCacheKeysDdds();
            stored.RemoveKeyCacheProject(12);
            Assert.Equal(new[] { "a_1" }, CacheKeyDds.GetCacheKeysDdds().KeysCache);

            CacheKeyDds.GetCacheKeysDdds().Save(true);
            Assert.Empty(CacheKeyDds.GetCacheKeysDdds().KeysCache);
        }

        [Fact]
        public void CacheHandlerKeepsAnItemUntilAForcedRefreshAndMarksMissingData()
        {
            var calls = 0;
            Func<string> load = () => "value" + ++calls;
            Assert.Equal("value1", CacheHandler.Get("test-key", load));
            Assert.Equal("value1", CacheHandler.Get("test-key", load));
            Assert.Equal("value2", CacheHandler.Get("test-key", load, false, true));

            Assert.Null(CacheHandler.Get<string>("test-null", () => null, true));
            Assert.Equal("nullData", CacheHandler.GetValue("test-null"));
            CacheHandler.DeleteForKey("test-key");
            CacheHandler.DeleteForKey("test-null");
        }

        [Fact]
        public void RoutesReachTheAddOnControllers()
        {
            new CustomRouteInitialization().Initialize(new InitializationEngine());

            Assert.Equal("ConfigOptimizelyIntegration", ControllerFor("/ConfigOptimizelyIntegration/SaveConfiguration"));
            Assert.Equal("OptimizelyIntegration", ControllerFor("/OptimizelyIntegration"));
        }

        private static object ControllerFor(string path)
        {
            return RouteTable.Routes.GetRouteData(new PathContext(path)).Values["controller"];
        }

        [Fact]
        public void LicenceIsWrittenAsXmlWithoutSchemaNamespaces()
        {
            var document = new XmlDocument();
            XmlUtils.XmlSerializeLicense(new License { Name = "Someone", ModuleAssemblyName = "Module" }, document);
            var xml = XmlUtils.GetXmlString(document);

            Assert.Equal("License", document.DocumentElement.Name);
            Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-8\"?><License>", xml);
            Assert.Contains("<Name>Someone</Name>", xml);
            Assert.DoesNotContain("xmlns", xml);
        }
    }
}
