/*
 * Serves the admin-menu page where an administrator sets the Optimizely personal token, the
 * project IDs and the audience sync flag. Index loads the stored configuration into the form model
 * and runs the license check. SaveConfiguration stores the posted form once model validation
 * passes, and that validation includes the model's own Validate. ClearCache deletes each cache key
 * recorded in the key store and then saves the store. A failed license check does not produce an
 * error page: its message, button label and redirect URL go onto the model for the view to show.
 */
using EPiServer.PlugIn;
using EPiServer.Security;
using Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Business;
using Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Business.DynamicDataStore;
using Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Models.Optimizely;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Controllers
{
    /// <summary>
    /// Access is gated twice: the plug-in entry needs Administer rights, and the Authorize
    /// attribute limits every action to the two listed roles.
    /// </summary>
    [EPiServer.PlugIn.GuiPlugIn(
        DisplayName = "Episerver Optimizely Plus",
        Url = "/ConfigOptimizelyIntegration",
        RequiredAccess = AccessLevel.Administer,
        Area = PlugInArea.AdminMenu
    )]
    [Authorize(Roles = "Administrators,WebAdmins")]
    public class ConfigOptimizelyIntegrationController : Controller
    {
        /// <summary>
        /// Method to clear cache.
        /// </summary>
        /// <returns></returns>
        public ActionResult ClearCache()
        {
            // With no saved key store it falls back to an empty one, so the loop runs zero times.
            CacheKeyDds data = CacheKeyDds.GetCacheKeysDdds() ?? new CacheKeyDds();
            foreach (string item in data.KeysCache)
            {
                CacheHandler.DeleteForKey(item);
            }
            data.Save(true);
            // MVC treats a null ActionResult as an empty response, so the caller gets no body.
            return null;
        }

        /// <summary>
        /// Index.
        /// </summary>
        /// <returns></returns>
        public ActionResult Index()
        {
            ConfigOptimizelyIntegrationModel formModel = new ConfigOptimizelyIntegrationModel();

            // Recover the values
            ConfigOptimizelyIntegrationDds storeData = ConfigOptimizelyIntegrationDds.GetOptimizelyIntegrationConfiguration();

            if (storeData != null)
            {
                formModel.PersonalToken = storeData.PersonalToken;
                formModel.ListProjectId = storeData.ListProjectId;

                // A stored null for the sync flag reads as off, but a site with no stored
                // configuration starts with it on, as the else branch shows.
                formModel.SynchronizeAudiences = storeData.SynchronizeAudiences.HasValue ? storeData.SynchronizeAudiences.Value : false;

                formModel.HasError = false;
            }
            else
            {
                formModel.SynchronizeAudiences = true;
            }

            // Validate license
            try
            {
                OptimizelyBusiness.ValidateStatusLicense();
            }
            catch (Exception ex)
            {
                formModel.HasError = true;
                string url, buttonName, messageError;
                // The exception message is turned into the text, button label and URL that the
                // view shows in place of the normal form.
                OptimizelyBusiness.GetMessageErrorLicense(ex.Message, out messageError, out buttonName, out url);
                formModel.ButtonName = buttonName;
                formModel.UrlRedirect = url;
                formModel.MessageError = messageError;

                return View(formModel);
            }
            return View(formModel);
        }

        /// <summary>
        /// Saves the configuration.
        /// </summary>
        /// <param name="formData">The form data.</param>
        /// <returns></returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult SaveConfiguration(ConfigOptimizelyIntegrationModel formData)
        {
            if (ModelState.IsValid)
            {
                // Commas split the IDs and RemoveEmptyEntries drops blanks, so '12,,34,' is stored
                // as ['12','34'].
                string[] splitChar = new string[] { "," };
                ConfigOptimizelyIntegrationDds data = new ConfigOptimizelyIntegrationDds(
                    formData.AllProjectId.Split(splitChar, StringSplitOptions.RemoveEmptyEntries).ToList(),
                    formData.PersonalToken,
                    formData.SynchronizeAudiences
                    );
                data.Save();
                return RedirectToAction("Index");
            }

            // On invalid input the comma string is split again into ListProjectId, so the Index
            // view can redisplay the entered IDs next to the errors.
            if (!string.IsNullOrEmpty(formData.AllProjectId))
            {
                List<string> list = new List<string>();
                string[] splitChar = new string[] { "," };
                foreach (string item in formData.AllProjectId.Split(splitChar, StringSplitOptions.RemoveEmptyEntries).ToList())
                {
                    list.Add(item);
                }
                formData.ListProjectId = list;
            }

            return View("Index", formData);
        }
    }
}
