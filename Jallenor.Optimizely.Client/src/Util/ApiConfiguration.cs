/*
 * Reads client settings from the application's appSettings, with each key built from one shared
 * prefix. Values are looked up again on every property access, so configuration changes are picked
 * up without caching.
 */
using System.Configuration;

namespace Jallenor.Optimizely.Client.Util
{
    public class ApiConfiguration
    {
        private static string _configPrefix = "Jallenor.Optimizely.";

        /// <summary>
        /// A missing BaseUrl falls back to the public API root, while the token and timeout
        /// properties return null when unset.
        /// </summary>
        public static string BaseUrl => ConfigurationManager.AppSettings[_configPrefix + "BaseUrl"] ?? "https://api.optimizely.com/";
        public static string PersonalToken => ConfigurationManager.AppSettings[_configPrefix + "PersonalToken"];
        public static string TimeOutResponse => ConfigurationManager.AppSettings[_configPrefix + "TimeoutResponse"];
    }
}
