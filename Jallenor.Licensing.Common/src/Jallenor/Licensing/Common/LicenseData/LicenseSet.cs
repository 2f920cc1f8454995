using System.Security.Cryptography;

namespace Jallenor.Licensing.Common.LicenseData
{
    /// <summary>
    /// Represents a full LicenseSet used for verification.
    /// Contains License and correspondent keyinfo.
    /// </summary>
    public class LicenseSet
    {
        /// <summary>
        /// RSA public key parameters paired with SerializedLicense so its signature can be checked.
        /// </summary>
        public RSAParameters KeyInfo { get; set; }
        public string SerializedLicense { get; set; }
        public string AssemblyName { get; set; }
    }
}
