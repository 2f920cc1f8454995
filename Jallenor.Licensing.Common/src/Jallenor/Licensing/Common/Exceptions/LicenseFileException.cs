using System;

namespace Jallenor.Licensing.Common.Exceptions
{
    /// <summary>
    /// Exception class to handle failures in reading an existing LicenseFile
    /// </summary>
    public class LicenseFileException : Exception
    {
        /// <summary>
        /// One fixed message covers both a missing file and a malformed one.
        /// </summary>
        public LicenseFileException()
            : base("License file not found or not in the correct format.")
        {
        }
    }
}
