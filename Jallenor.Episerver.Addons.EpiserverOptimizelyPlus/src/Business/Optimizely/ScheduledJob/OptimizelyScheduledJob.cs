/*
 * Runs as an Episerver scheduled job that refreshes Optimizely data. It first validates the
 * license and stops with a license error message if that fails. It then keeps the project list
 * from the stored OptimizelyDataDds record and runs the processing job. If processing throws, it
 * writes that earlier list back to the store, logs the full exception chain and fails with a
 * generic message. A successful run returns a completion message, which the scheduler shows as the
 * job's status.
 */
using EPiServer.Logging;
using EPiServer.PlugIn;
using EPiServer.Scheduler;
using Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Business.DynamicDataStore;
using Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Models.Optimizely;
using System;
using System.Collections.Generic;

namespace Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Business.Optimizely.ScheduledJob
{
    [ScheduledPlugIn(DisplayName = "Optimizely Scheduled Job",
                        Description = "")]
    public class OptimizelyScheduledJob : ScheduledJobBase
    {
        private readonly ILogger _log = LogManager.GetLogger();
        private static ILogger logger = LogManager.GetLogger();
        public override string Execute()
        {
            try
            {
                OptimizelyBusiness.ValidateStatusLicense();
            }
            catch (Exception ex)
            {
                _log.Error($"Error detail:{ex.Message}");
                ProcessInnerExceptions(ex);
                // The original exception isn't attached; its messages are only in the log. Source
                // is set so the failure shows where it came from.
                throw new Exception(OptimizelyBusiness.GetMessageErrorLicense(ex.Message))
                {
                    Source = "Jallenor.Licensing.Client",
                };
            }
            // Null when the job has never stored data, in which case there is nothing to restore
            // on failure.
            var itemCacheData = OptimizelyDataDds.GetOptimizelyDataDds();
            IList<OptimizelyProjectHelper> projectsDdsBefore = new List<OptimizelyProjectHelper>();
            if (itemCacheData != null)
            {
                //Set the current list of optimizely data in a temporary variable to use it if any error was happened
                projectsDdsBefore = itemCacheData.ProjectData;
            }
            try
            {
                OptimizelyBusiness.ExecuteProcessJob();

                return "Job Completed Successfully";
            }
            catch (Exception ex)
            {
                //if any error a rollback is sent
                if (itemCacheData != null)
                {
                    // Putting back the earlier list and saving it overwrites the stored record, so
                    // a failed run doesn't leave partial project data behind.
                    itemCacheData.ProjectData = projectsDdsBefore;
                    itemCacheData.Save(false);
                }
                _log.Error($"Error detail:{ex.Message}");
                ProcessInnerExceptions(ex);
                // Callers see only this fixed message; the cause is only in the logged chain.
                throw new InvalidOperationException("The Optimizely server cannot be reached at this time. Please try again or contact Optimizely support.");
            }
        }

        /// <summary>
        /// Walks the InnerException chain recursively and stops at null. The first call logs the
        /// outer message again, so an exception with one inner exception produces two "inner"
        /// lines.
        /// </summary>
        private void ProcessInnerExceptions(Exception ex)
        {
            if (ex != null)
            {
                _log.Error($"Error detail inner:{ex.Message}");
                ProcessInnerExceptions(ex.InnerException);
            }
        }
    }
}
