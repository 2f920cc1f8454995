/*
 * Decides whether the calling assembly holds a usable license, and keeps one manager per assembly
 * name in a static register. GetLicenseManager drops register entries older than
 * LicenseConfig.LicenseCacheExpiration and otherwise builds a new manager, whose constructor loads
 * the license file at once. Only managers that loaded a license are cached; otherwise null is
 * returned. GetLicenseStatus checks expiry, assembly name, version and, when required, online
 * activation in that order, returning the first failure. Activation posts the license to the
 * server and keeps the returned status for later checks.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Jallenor.Licensing.Client.Http;
using Jallenor.Licensing.Common.JsonData;
using Jallenor.Licensing.Common.LicenseData;
using Jallenor.Licensing.Common.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Hosting;

namespace Jallenor.Licensing.Client
{
    public class LicenseManager
    {
        /// <summary>
        /// Keyed by the simple assembly name, so assemblies that differ only in version share one
        /// entry.
        /// </summary>
        static Dictionary<string, LicenseManagerCacheEntry> managerRegister;
        AssemblyName _assemblyName;

        public License License { get; private set; }

        public Assembly CallingAssembly { get; private set; }

        /// <summary>
        /// Starts as Required. ActivateLicense contacts the server only while the status is still
        /// Required, so once the server returns another status this manager stops asking.
        /// </summary>
        public ActivationStatus LicenseActivation { get; set; }

        public AssemblyName AssemblyName
        {
            get
            {
                // Filled lazily from CallingAssembly; stays null when no assembly is set.
                if (_assemblyName == null && CallingAssembly != null)
                {
                    _assemblyName = new AssemblyName(CallingAssembly.FullName);
                }

                return _assemblyName;
            }
        }

        LicenseManager(Assembly assembly)
        {
            CallingAssembly = assembly;
            LicenseActivation = ActivationStatus.Required;

            // LoadLicense reads AssemblyName, so CallingAssembly must be assigned before this
            // call.
            LoadLicense();
        }

        static public LicenseManager GetLicenseManager()
        {
            // GetCallingAssembly returns the assembly of the method that called this overload, so
            // licensed code must call it directly rather than through a helper in another
            // assembly.
            return GetLicenseManager(Assembly.GetCallingAssembly());
        }

        static public LicenseManager GetLicenseManager(Assembly callingAssembly)
        {
            if (managerRegister == null)
            {
                managerRegister = new Dictionary<string, LicenseManagerCacheEntry>();
            }

            AssemblyName assemblyName = new AssemblyName(callingAssembly.FullName);
            LicenseManagerCacheEntry entry = null;
            
            if (managerRegister.ContainsKey(assemblyName.Name))
            {
                entry = managerRegister[assemblyName.Name];

                // An entry is stale once its Expiration is earlier than now; for example, an entry
                // cached at 10:00 with a 30-minute expiration is rebuilt by a call at 10:31.
                if (entry.Expiration.CompareTo(DateTime.Now) < 0)
                {
                    entry = null;
                }
            }

            if (entry == null)
            {
                LicenseManager licenseManager = new LicenseManager(callingAssembly);

                // A manager without a license is neither cached nor returned, so the next call
                // tries to load the file again.
                if (licenseManager.License != null)
                {
                    entry = new LicenseManagerCacheEntry()
                    {
                        Expiration = DateTime.Now.Add(LicenseConfig.LicenseCacheExpiration),
                        LicenseManager = licenseManager
                    };

                    managerRegister[assemblyName.Name] = entry;
                }
            }
            
            return entry?.LicenseManager;
        }

        public bool IsLicenseValid()
        {
            return GetLicenseStatus() == LicenseStatus.Valid;
        }

        public LicenseStatus GetLicenseStatus()
        {
            if (License != null)
            {
                // DateTime.MinValue marks a license with no expiry date.
                if (License.ExpirationDate != DateTime.MinValue)
                {
                    //License has expired
                    if (DateTime.Now.CompareTo(License.ExpirationDate) > 0)
                    {
                        return LicenseStatus.Expired;
                    }
                }

                //Assembly does not match License
                if (License.ModuleAssemblyName.ToLowerInvariant() != AssemblyName.Name.ToLowerInvariant())
                {
                    return LicenseStatus.AssemblyNotValid;
                }

                //Test Version Status specified in License
                if (!string.IsNullOrWhiteSpace(License.ModuleVersion))
                {
                    // ModuleVersion is either a single minimum version or a bracketed range; a
                    // malformed range makes VersionComparison throw rather than return false.
                    if (!VersionComparison(License.ModuleVersion, AssemblyName.Version))
                        return LicenseStatus.VersionNotValid;
                }

                //Test Activation Status for License when required
                if (License.RequiresActivation && ActivateLicense() != ActivationStatus.Activated)
                {
                    // Reached when activation is required and the status is not Activated.
                    // ActivateLicense can also throw, so a failed request surfaces as an
                    // exception, not as this status.
                    return LicenseStatus.NotActivated;
                }

                return LicenseStatus.Valid;
            }
            
            // Error means no license was loaded.
            return LicenseStatus.Error;
        }

        private void LoadLicense()
        {
            // A configured path takes precedence over the App_Data defaults below.
            var licensePath = LicenseConfig.LicensePath;

            if (String.IsNullOrWhiteSpace(licensePath))
            {
                //Builds the full path for Web
                if (HttpContext.Current != null)
                {
                    // For an assembly named Foo this maps ~/App_Data/Foo.lic to a physical path.
                    licensePath = HttpContext.Current.Server.MapPath($"~/App_Data/{AssemblyName.Name}.lic");
                }
                //Builds the full path for self hosted services
                else if (HostingEnvironment.ApplicationPhysicalPath != null)
                {
                    // No separator is inserted, so the result relies on ApplicationPhysicalPath
                    // ending in one.
                    licensePath = $"{HostingEnvironment.ApplicationPhysicalPath}App_Data/{AssemblyName.Name}.lic";
                }
            }

            // With no configured path, no HttpContext and no hosting path, License stays null.
            if (!String.IsNullOrWhiteSpace(licensePath))
            {
                License = LicenseReader.ReadLicense(licensePath);
            }
        }

        private ActivationStatus ActivateLicense()
        {
            if (LicenseActivation == ActivationStatus.Required)
            {
                try
                {
                    var endpoint = new Uri(LicenseConfig.LicenseServer + "/api/activation/");
                    // The site name is written into the license itself before it is posted as the
                    // request body.
                    License.ActivationDomain = HostingEnvironment.SiteName;

                    // .Result blocks until the request finishes, and failures arrive wrapped in an
                    // AggregateException.
                    var response = HttpConnectionManager.PerformPostAsync(endpoint, License, false).Result;

                    // A 204 reply leaves the status at Required, so the next status check posts
                    // again.
                    if (response != null)
                    {
                        var result = response.ToObject<ActivationResult>();
                        LicenseActivation = result.ActivationStatus;
                    }
                }
                catch (Exception ex)
                {
                    
                    throw ex;
                }
            }

            return LicenseActivation;
        }

        private bool VersionComparison(string versionString, Version versionToCompare)
        {
            //If the License does not have a range it means it will floor the installed Version, meaning this client version will work with higher versions in the future
            if (versionString.Contains(","))
            {
                bool isMinInclusive;
                bool isMaxInclusive;

                // A range must open with "(" or "[" and close with ")" or "]"; anything else
                // throws.
                if (versionString.StartsWith("("))
                    isMinInclusive = true;
                else if (versionString.StartsWith("["))
                    isMinInclusive = false;
                else
                    throw new Exception("Invalid Version Format");

                if (versionString.EndsWith(")"))
                    isMaxInclusive = true;
                else if (versionString.EndsWith("]"))
                    isMaxInclusive = false;
                else
                    throw new Exception("Invalid Version Format");

                // Only the first two comma-separated parts are used.
                string[] versions = versionString.Split(',');

                versions[0] = versions[0].TrimStart('(', '[').Trim();
                versions[1] = versions[1].TrimEnd(')', ']').Trim();

                // Version parsing needs at least major.minor, so a bound such as "1" throws.
                Version minVersion = new Version(versions[0]);
                Version maxVersion = new Version(versions[1]);

                //If it does not reach MinVersion, it's invalid
                if (versionToCompare.CompareTo(minVersion) < 0)
                {
                    return false;
                }

                //If it exceeds MaxVersion, it's invalid
                if (versionToCompare.CompareTo(maxVersion) > 0)
                {
                    return false;
                }

                if (isMinInclusive && isMaxInclusive)
                    return versionToCompare.CompareTo(minVersion) > 0 && versionToCompare.CompareTo(maxVersion) < 0;
                else if (!isMinInclusive && isMaxInclusive)
                    return versionToCompare.CompareTo(minVersion) >= 0 && versionToCompare.CompareTo(maxVersion) < 0;
                else if (isMinInclusive && !isMaxInclusive)
                    return versionToCompare.CompareTo(minVersion) > 0 && !(versionToCompare.CompareTo(maxVersion) > 0);
                else if (!isMinInclusive && !isMaxInclusive)
                    return versionToCompare.CompareTo(minVersion) >= 0 && !(versionToCompare.CompareTo(maxVersion) > 0);
            }
            else
            {
                Version minVersion = new Version(versionString);
                                
                if (versionToCompare.CompareTo(minVersion) >= 0)
                {
                    return true;
                }
            }

            // Reached when a single-version license is above the installed version.
            return false;
        }
    }
}
