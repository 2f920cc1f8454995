using Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Business.DynamicDataStore;
using Newtonsoft.Json.Linq;
using OptimizelyApi;
using System;
using System.Collections.Generic;
using System.IO;

namespace Jallenor.Tests
{
    /// <summary>
    /// Starts the Optimizely stand-in on the address the App.config names, optionally from a seed.
    /// </summary>
    public abstract class ApiStandInTest : StandInTest, IDisposable
    {
        protected const string Token = "test-token";
        private OptimizelyApiServer _server;

        protected void StartApi(JObject seed = null)
        {
            string seedFile = null;
            if (seed != null)
            {
                seedFile = Path.Combine(Environment.CurrentDirectory, "seed.json");
                File.WriteAllText(seedFile, seed.ToString());
            }
            // The server takes a file path rather than the JSON itself, so the seed is written to
            // disk first; with no seed, the path is null.
            _server = new OptimizelyApiServer("http://127.0.0.1:5011/", Token, seedFile);
            _server.Start();
        }

        protected static void Configure(params string[] projectIds)
        {
            new ConfigOptimizelyIntegrationDds(new List<string>(projectIds), Token, true).Save();
        }

        public void Dispose()
        {
            _server?.Stop();
        }
    }
}
