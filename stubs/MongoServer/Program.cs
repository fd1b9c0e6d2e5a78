// Stand-in of the MongoDB server for the project's tests and runs: the command line that starts
// it on 127.0.0.1 and runs until stopped (Ctrl+C or SIGTERM).
namespace MongoServer
{
    public static class Program
    {
        /// <summary>The port is the first argument, else MONGO_STANDIN_PORT, else 27017.</summary>
        public static void Main(string[] args)
        {
            var port = int.Parse(args.FirstOrDefault() ?? Environment.GetEnvironmentVariable("MONGO_STANDIN_PORT") ?? "27017");
            using var server = MongoStandIn.Start(port);
            Console.WriteLine($"MongoDB stand-in listening on 127.0.0.1:{server.Port}");

            var stopped = new ManualResetEventSlim();
            Console.CancelKeyPress += (_, e) => { e.Cancel = true; stopped.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (_, _) => stopped.Set();
            stopped.Wait();
        }
    }
}
