/*
 * Adds Optimizely scripts to public page requests through the client resource framework, which
 * calls RegisterResources for each request. A local result script is required first at the header.
 * Then one CDN script is added per project id in the stored integration configuration. Last, the
 * code snippet of the first stored custom event whose path matches the request is inlined.
 */
using EPiServer.Editor;
using EPiServer.Framework.Web.Resources;
using EPiServer.Logging;
using EPiServer.Web;
using Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Business.DynamicDataStore;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;

namespace Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Business {
    [ClientResourceRegister]
    public class OptimizelyScriptRegister : IClientResourceRegister {
        public OptimizelyScriptRegister() {

        }

        public void RegisterResources(IRequiredClientResourceList requiredResources,
            HttpContextBase context) {
            // Requests to the system directory and pages in edit mode get none of these scripts.
            if (HttpRequestSupport.IsRequestSystemDirectory || PageEditing.PageIsInEditMode) return;


            requiredResources.RequireScript($"/Static/Optimizely/js/result.js", "ResultJs").AtHeader();
            // add project on Optimizely
            var value = ConfigOptimizelyIntegrationDds.GetOptimizelyIntegrationConfiguration();
            if (value != null) {
                // Each project id gets its own resource name, e.g. id 123 becomes
                // EPiServer.Optimizely.123 and loads the CDN file 123.js.
                foreach (var item in value.ListProjectId) {
                    var pathScript = string.Format(@"https://cdn.optimizely.com/js/{0}.js", item);
                    requiredResources.RequireScript(pathScript, "EPiServer.Optimizely." + item).AtHeader();
                }
            }
            //add script custom
            var valueDds = SetupCustomEventDds.GetListSetupCustomEventDds().FirstOrDefault(
                item => item.VirtualPath.Equals(
                    context.Request.FilePath.Substring(1, context.Request.FilePath.Length - 1)));
            // The stored VirtualPath is compared with the request path minus its leading slash,
            // e.g. /news/a.aspx matches news/a.aspx.
            if (valueDds != null) {
                requiredResources.RequireScriptInline(valueDds.CodeSnippet);
            }
        }

        private static readonly Regex _regexAllowedCharacters
            = new Regex(@"^[0-9a-zA-Z\-_]*$", RegexOptions.Compiled);
    }
}
