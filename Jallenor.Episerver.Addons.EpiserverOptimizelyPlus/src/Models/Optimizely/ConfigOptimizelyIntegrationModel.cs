/*
 * Carries the configuration form between the admin controller and its view, and checks it through
 * IValidatableObject. Project IDs arrive as one comma-separated string in AllProjectId and are
 * redisplayed from ListProjectId. HasError and the three message fields carry a license problem
 * back to the page. Validate checks the IDs against the projects the API returns for the token,
 * then checks the token, then the license.
 */
using Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Business;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Models.Optimizely
{
    public class ConfigOptimizelyIntegrationModel : IValidatableObject
    {
        /// <summary>
        /// The list project id
        /// </summary>
        public List<string> ListProjectId { set; get; }

        /// <summary>
        /// Holds the raw comma-separated IDs as posted; Validate and the controller split this
        /// string without trimming the entries.
        /// </summary>
        public string AllProjectId { set; get; }

        /// <summary>
        /// The personal token
        /// </summary>
        [DisplayName("Personal Token")]
        [Required]
        public string PersonalToken { get; set; }

        [DisplayName("Synchronize audiences")]
        [Required]
        public bool SynchronizeAudiences { get; set; }

        /// <summary>
        /// The controller sets this, together with the next three properties, when its license
        /// check fails.
        /// </summary>
        public bool HasError { get; set; } = false;

        public string MessageError { get; set; }

        public string UrlRedirect { get; set; }

        public string ButtonName { get; set; }

        /// <summary>
        /// Validates the specified validation context.
        /// </summary>
        /// <param name="validationContext">The validation context.</param>
        /// <returns>IEnumerable&lt;ValidationResult&gt;.</returns>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // Every problem found is collected and returned together, so the page can list several
            // errors at once; an empty list means the model is valid.
            List<ValidationResult> ListErrors = new List<ValidationResult>();
            try
            {
                string[] splitChar = new string[] { "," };
                if (!string.IsNullOrEmpty(AllProjectId))
                {
                    List<string> allProjects = AllProjectId.Split(splitChar, StringSplitOptions.RemoveEmptyEntries).ToList();

                    // Groups equal strings and keeps any seen more than once, so '1,2,1' yields
                    // "There are project duplicated: '1'." Because entries are untrimmed, '2' and
                    // ' 2' are not treated as duplicates.
                    IEnumerable<string> duplicateKeys = allProjects.GroupBy(c => c).Where(grp => grp.Count() > 1).Select(grp => grp.Key);
                    int duplicateKeysCount = duplicateKeys.Count();
                    if (duplicateKeysCount > 0)
                    {
                        // An empty member name makes MVC treat the error as model-level, so it
                        // appears in the summary and not beside a field.
                        ListErrors.Add(new ValidationResult(
                                       string.Format("There are project duplicated: '{0}'.", duplicateKeys.Aggregate((string current, string next) => current + ", " + next)),
                                       new string[] { "" }
                                   ));
                    }
                    // All projects are fetched once with the entered token, and each ID is then
                    // matched on IdOriginal. For example, 'abc' fails TryParse and gets the
                    // invalid message, while '999' parses but is reported missing when no project
                    // has that ID.
                    List<global::Jallenor.Optimizely.Client.Data.Projects.Project> allApiProjects = OptimizelyBusiness.GetlAllProjectApiTotal(this.PersonalToken);
                    foreach (string item in allProjects)
                    {
                        long projectId = 0;
                        if (!long.TryParse(item, out projectId))
                        {
                            ListErrors.Add(new ValidationResult(
                                   string.Format("The Project ID '{0}' is invalid.", item),
                                   new string[] { "" }
                               ));
                        }
                        else if (allApiProjects.FirstOrDefault(c => c.IdOriginal == projectId) == null)
                        {
                            // Validate the project exists in Optimizely via API
                            ListErrors.Add(new ValidationResult(
                                   string.Format("The Project ID '{0}' doesn't exists in Optimizely.", item),
                                   new string[] { "" }
                               ));
                        }
                    }
                }
                else
                {
                    ListErrors.Add(new ValidationResult(
                                  "Required at least one project",
                                  new string[] { "" }
                              ));
                }

                if (string.IsNullOrEmpty(PersonalToken))
                {
                    // Unlike the other errors, this one names PersonalToken, so it attaches to
                    // that field.
                    ListErrors.Add(new ValidationResult(
                                      "The personal token is required.",
                                      new string[] { "PersonalToken" }
                                  ));
                }
                OptimizelyBusiness.ValidateStatusLicense();
            }
            catch (Exception ex)
            {
                // Any throw inside the try lands here, whether from the API call or the license
                // check. Results added before the throw are kept and one more is appended. Only an
                // exception whose Source is the licensing client gets its specific message; any
                // other gets the generic one.
                if (ex.Source.Equals("Jallenor.Licensing.Client"))
                {
                    string messageError = "";

                    // Get message to show
                    messageError = OptimizelyBusiness.GetMessageErrorLicense(ex.Message);

                    ListErrors.Add(new ValidationResult(
                                   messageError,
                                   new string[] { "" }
                               ));
                }
                else
                {
                    ListErrors.Add(new ValidationResult(
                                   "Some of the entered data is invalid. Please check.",
                                   new string[] { "" }
                               ));
                }
            }

            return ListErrors;
        }
    }
}
