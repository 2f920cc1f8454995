using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Web;
using Xunit;

namespace Jallenor.Tests
{
    /// <summary>
    /// The tests share the stand-ins' static state (stores, cache, services), so they run in one
    /// collection, one at a time.
    /// </summary>
    [CollectionDefinition("StandIn", DisableParallelization = true)]
    public class StandInCollection
    {
    }

    [Collection("StandIn")]
    public abstract class StandInTest
    {
        /// <summary>
        /// Under Mono, System.Web's runtime (reached through HttpUtility, outside a site too) puts
        /// its own configuration system in place of the test's App.config, which then reads no
        /// appSettings. The runtime is reached once here and the App.config's system put back.
        /// </summary>
        static StandInTest()
        {
            var field = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
            var appConfig = ConfigurationManager.AppSettings.Count > 0 ? field?.GetValue(null) : null;
            System.Web.HttpUtility.UrlEncode("a b");
            if (appConfig != null)
            {
                field.SetValue(null, appConfig);
            }
        }

        protected StandInTest()
        {
            var appData = Path.Combine(Environment.CurrentDirectory, "App_Data");
            if (Directory.Exists(appData))
            {
                Directory.Delete(appData, true);
            }
        }
    }

    /// <summary>
    /// A request for a path, e.g. "/about/", as routing and the client resource register read it.
    /// </summary>
    public class PathContext : HttpContextBase
    {
        private readonly HttpRequestBase _request;

        public PathContext(string path)
        {
            _request = new PathRequest(path);
        }

        public override HttpRequestBase Request => _request;

        private class PathRequest : HttpRequestBase
        {
            private readonly string _path;

            public PathRequest(string path)
            {
                _path = path;
            }

            public override string AppRelativeCurrentExecutionFilePath => "~" + _path;

            public override string FilePath => _path;

            public override string PathInfo => string.Empty;
        }
    }
}
