using System;
using System.Linq;
using Jallenor.Licensing.Common;

namespace Jallenor.Licensing.Common.JsonData
{
    /// <summary>
    /// Result generated from an online activation attempt.<br/>
    /// Result contains the guid of the license requesting activation<br/>
    /// and the status of the activation.
    /// </summary>
    public class ActivationResult
    {
        /// <summary>
        /// Matches License.Id of the license that asked for activation.
        /// </summary>
        public Guid LicenseId { get; set; }
        public ActivationStatus ActivationStatus { get; set; }
    }
}
