using System;

namespace Jallenor.Licensing.Common.Exceptions
{
    /// <summary>
    /// Exception class to handle when license xml comparison with signature
    /// yields a negative result
    /// </summary>
    public class LicenseSignatureException : Exception
    {
        /// <summary>
        /// Raised when the signature check against the license XML fails.
        /// </summary>
        public LicenseSignatureException()
            : base("Incorrect License File Signature. License file might be corrupt.")
        {
        }
    }
}
