/*
 * Pairs a cached LicenseManager with the time after which it is rebuilt.
 */
using System;

namespace Jallenor.Licensing.Client
{
    class LicenseManagerCacheEntry
    {
        public DateTime Expiration { get; set; }
        public LicenseManager LicenseManager { get; set; }
    }
}
