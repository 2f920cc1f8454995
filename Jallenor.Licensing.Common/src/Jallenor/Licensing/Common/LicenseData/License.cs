using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Jallenor.Licensing.Common.LicenseData
{
    /// <summary>
    /// Public properties with setters are what XmlSerializer writes, so renaming one changes the
    /// license XML and breaks files already issued.
    /// </summary>
    [Serializable]
    public class License
    {
        /// <summary>
        /// Unique identifier for a specific license.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Client's name.
        /// </summary>
        [DisplayName("Customer Name")]
        [Required]
        public string Name { get; set; }

        /// <summary>
        /// Client's Company Name. Optional.
        /// </summary>
        [DisplayName("Customer Company")]
        public string Company { get; set; }

        /// <summary>
        /// Contact email for the client.
        /// </summary>
        [DisplayName("Customer Email")]
        [Required]
        [RegularExpression(@"^\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*$")]
        public string Email { get; set; }

        /// <summary>
        /// This assumes there can only be one license for one module.
        /// </summary>
        [DisplayName("Module Assembly Name")]
        [Required]
        public string ModuleAssemblyName { get; set; }

        /// <summary>
        /// Major.Minor version Range such as [1.0,2.0]<br/>
        /// To restrict to a version, [1.0,1.0] will work<br/>
        /// Infinity is not supported.<br/>
        /// Developers only need to be concerned with two numbers<br/>
        /// E.g. [3.0,4.0] will only contain '3.0' versions.
        /// </summary>
        [DisplayName("Module Version Range")]
        [Required]
        public string ModuleVersion { get; set; }

        /// <summary>
        /// License Issue Date.
        /// </summary>
        public DateTime IssueDate { get; set; }

        /// <summary>
        /// License Expiration Date. Optional.
        /// </summary>
        [DisplayName("License Expiration Date")]
        public DateTime ExpirationDate { get; set; }

        /// <summary>
        /// Convenience property for the license expiration date.<br/>
        /// Use yyyyMMdd format to assign value.
        /// </summary>
        [DisplayName("License Expiration Date")]
        public string ExpirationDateString { get; set; }

        /// <summary>
        /// When true, the license is meant to be confirmed online, with the result returned as an
        /// ActivationResult.
        /// </summary>
        [DisplayName("Requires Online Activation")]
        public bool RequiresActivation { get; set; }

        public string ActivationDomain { get; set; }

    }
}
