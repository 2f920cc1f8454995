// Stand-in for the Optimizely REST service (v2): starts the server from the command line.
using System;
using System.Threading;

namespace OptimizelyApi
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: OptimizelyApi.exe http://127.0.0.1:5010/ <token> [seed.json]");
                return 2;
            }
            var server = new OptimizelyApiServer(args[0], args[1], args.Length > 2 ? args[2] : null);
            server.Start();
            Console.WriteLine("Optimizely stand-in listening on " + args[0]);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
