// Stand-in of the Docker engine (no daemon runs here): the command line that starts it on a unix
// socket, seeds containers, and runs until stopped (Ctrl+C or SIGTERM); or the compose stand-in.
using System.Runtime.InteropServices;
using System.Text.Json.Nodes;

namespace DockerEngine
{
    public static class Program
    {
        /// <summary>
        /// <c>compose -f file up -d|down</c> runs the compose stand-in (Compose.cs). Otherwise, arguments,
        /// in any order: a socket path (default /var/run/docker.sock); containers to seed as
        /// <c>name=state</c> or <c>name=state:image</c> (e.g. <c>mongo=exited:mongo:7.0</c>; the
        /// image defaults to the name); and JSON files holding
        /// <c>[{"Name":"mongo","Image":"mongo:7.0","State":"exited"}]</c>.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.FirstOrDefault() == "compose")
                return Compose.Run(args[1..]);
            var socketPath = DockerEngineStandIn.DefaultSocketPath;
            var seeds = new List<(string Name, string State, string Image)>();
            foreach (var arg in args) {
                if (arg.EndsWith(".json", StringComparison.OrdinalIgnoreCase)) {
                    foreach (var item in JsonNode.Parse(File.ReadAllText(arg))!.AsArray())
                        seeds.Add(((string)item!["Name"]!, (string?)item["State"] ?? "created", (string?)item["Image"] ?? (string)item["Name"]!));
                }
                else if (arg.IndexOf('=') is var eq and > 0) {
                    var name = arg[..eq];
                    var rest = arg[(eq + 1)..].Split(':', 2);
                    seeds.Add((name, rest[0], rest.Length > 1 ? rest[1] : name));
                }
                else {
                    socketPath = arg;
                }
            }

            using var engine = DockerEngineStandIn.Start(socketPath);
            foreach (var (name, state, image) in seeds)
                engine.AddContainer(name, image, state);
            Console.WriteLine($"Docker engine stand-in listening on {engine.SocketPath} with {seeds.Count} container(s)");

            // Ctrl+C or SIGTERM end the wait, and the engine's disposal removes the socket file.
            var stopped = new ManualResetEventSlim();
            using var sigint = PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; stopped.Set(); });
            using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stopped.Set(); });
            stopped.Wait();
            return 0;
        }
    }
}
