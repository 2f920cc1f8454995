using System;
using System.IO;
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
        protected StandInTest()
        {
            var appData = Path.Combine(Environment.CurrentDirectory, "App_Data");
            if (Directory.Exists(appData))
            {
                Directory.Delete(appData, true);
            }
        }
    }
}
