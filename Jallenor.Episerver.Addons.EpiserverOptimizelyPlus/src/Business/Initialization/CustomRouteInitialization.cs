/*
 * Adds two MVC routes to the global route table at startup, mapping the
 * ConfigOptimizelyIntegration and OptimizelyIntegration URL prefixes to controllers of the same
 * names.
 */
using EPiServer.Framework;
using EPiServer.Framework.Initialization;
using System.Web.Mvc;
using System.Web.Routing;

namespace Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Business.Initialization
{
    [InitializableModule]
    public class CustomRouteInitialization : IInitializableModule
    {
        public void Initialize(InitializationEngine context)
        {
            // With no action segment the route defaults to Index, so "ConfigOptimizelyIntegration"
            // runs Index and "ConfigOptimizelyIntegration/Save" runs Save. The null name means URL
            // generation can't select this route by name.
            RouteTable.Routes.MapRoute(
                name: null,
                url: "ConfigOptimizelyIntegration/{action}",
                defaults: new { controller = "ConfigOptimizelyIntegration", action = "Index" });
            RouteTable.Routes.MapRoute(
                name: null,
                url: "OptimizelyIntegration/{action}",
                defaults: new { controller = "OptimizelyIntegration", action = "Index" }
            );
        }
        /// <summary>
        /// The routes stay registered after shutdown of this module.
        /// </summary>
        public void Uninitialize(InitializationEngine context)
        {

        }
    }
}
