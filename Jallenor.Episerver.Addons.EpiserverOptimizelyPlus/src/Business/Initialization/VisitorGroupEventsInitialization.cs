/*
 * Pushes each saved Episerver visitor group to Optimizely as an audience when audience sync is
 * enabled. Initialize subscribes a handler to the SavedVisitorGroup event and Uninitialize removes
 * it. On each save, the handler reads the stored integration configuration, validates the license
 * and sends the visitor group to the first configured project. Exceptions from these steps are
 * logged and not rethrown from the handler.
 */
using EPiServer.Framework;
using EPiServer.Framework.Initialization;
using EPiServer.Logging;
using EPiServer.Personalization.VisitorGroups;
using EPiServer.Personalization.VisitorGroups.Internal;
using EPiServer.Web;
using Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Business.DynamicDataStore;
using System;
using System.Linq;

namespace Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Business.Initialization
{
    [InitializableModule]
    public class VisitorGroupEventsInitialization : IInitializableModule
    {
        private readonly ILogger _log = LogManager.GetLogger();
        public void Initialize(InitializationEngine context)
        {
            VisitorGroupEvents.Instance.SavedVisitorGroup += SaveVisitorGroup;
        }
        private void SaveVisitorGroup(object sender, VisitorGroupEventArgs e)
        {
            var item = ConfigOptimizelyIntegrationDds.GetOptimizelyIntegrationConfiguration();
            // A missing configuration or a flag that is null or false means nothing is sent.
            if (item != null && item.SynchronizeAudiences.HasValue && item.SynchronizeAudiences.Value)
            {
                if (item.SynchronizeAudiences.Value)
                {
                    try
                    {
                        OptimizelyBusiness.ValidateStatusLicense();
                        // Only the first project id is used. An empty list gives null, which
                        // Convert turns into project 0. A non-numeric id throws FormatException,
                        // which is caught and logged.
                        var projectId = Convert.ToInt64(item.ListProjectId.FirstOrDefault());
                        OptimizelyBusiness.SaveAudience(projectId, e.VisitorGroup, item);
                    }
                    catch (Exception ex)
                    {
                        // Only the message is logged, without the stack trace or inner exceptions.
                        _log.Error($"Error detail:{ex.Message}");
                    }
                }
            }
        }

        public void Uninitialize(InitializationEngine context)
        {
            // Removing the same handler stops further pushes once the module is shut down.
            VisitorGroupEvents.Instance.SavedVisitorGroup -= SaveVisitorGroup;
        }

        public void Preload(string[] parameters)
        {
        }
    }
}
