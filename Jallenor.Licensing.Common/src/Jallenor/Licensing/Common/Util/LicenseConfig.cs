using System;
using System.Configuration;
using System.Linq;

namespace Jallenor.Licensing.Common.Util
{
    /// <summary>
    /// This class gathers all configurable variables from appSettings.
    /// </summary>
    public class LicenseConfig
    {
        #region Class variables

        /// <summary>
        /// Every appSettings key read by this class starts with this prefix, e.g.
        /// "Jallenor.Licensing.LicensePath".
        /// </summary>
        static string nameRoot = "Jallenor.Licensing.";

        #endregion
        #region Public Properties

        /// <summary>
        /// Returns null when the key is absent; no default is applied here.
        /// </summary>
        public static string LicensePath
        {
            get
            { return ConfigurationManager.AppSettings[nameRoot + "LicensePath"]; }
        }

        public static string LicenseServer
        {
            get
            { return ConfigurationManager.AppSettings[nameRoot + "LicenseServer"] ?? "https://license-server.example"; }
        }

        /// <summary>
        /// Configurable license cache expiration time.
        /// Default: Six Hours
        /// </summary>
        public static TimeSpan LicenseCacheExpiration
        {
            get
            {
                // A missing, empty or whitespace value falls through to the six-hour default.
                if (string.IsNullOrWhiteSpace(ConfigurationManager.AppSettings[nameRoot+"LicenseCacheExpiration"]) == false)
                {
                    TimeSpan parsedTimeSpan = TimeSpan.MinValue;
                    // Uses TimeSpan.TryParse formats, so "02:30:00" gives two and a half hours and
                    // "1.00:00:00" gives one day; an unparsable value also falls back to the
                    // default.
                    if (TimeSpan.TryParse(ConfigurationManager.AppSettings[nameRoot + "LicenseCacheExpiration"], out parsedTimeSpan))
                        return parsedTimeSpan;
                }
                return new TimeSpan(6, 0, 0);
            }
        }

        #endregion
    }
}
