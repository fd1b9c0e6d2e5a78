// Stand-in of Docker's compose tool (docker-compose), for the two commands IxteTix's DockerController
// runs: "-f <file> up -d" and "-f <file> down". It reads the services of the compose file and drives
// the running engine (the stand-in of this folder) over its unix socket, with the engine routes that
// engine serves. Only services with an image are run; nothing else of the file is read.
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using YamlDotNet.RepresentationModel;

namespace DockerEngine
{
    /// <summary>The <c>compose</c> mode of the program, which the <c>docker-compose</c> script beside it runs.</summary>
    internal static class Compose
    {
        /// <summary>Runs one command; returns the exit code (0 on success), with a message on stderr otherwise.</summary>
        public static int Run(string[] args)
        {
            try {
                var (file, command) = args switch {
                    ["-f", var f, "up", "-d"] => (f, "up"),
                    ["-f", var f, "down"] => (f, "down"),
                    _ => throw new ArgumentException("usage: docker-compose -f <file> up -d | docker-compose -f <file> down")
                };
                // The project is named after the compose file's folder, and every name derives from it.
                var path = Path.GetFullPath(file);
                var project = Path.GetFileName(Path.GetDirectoryName(path))!.ToLowerInvariant();
                var services = Services(path);
                using var engine = new HttpClient(new SocketsHttpHandler {
                    ConnectCallback = async (_, token) => {
                        var socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
                        await socket.ConnectAsync(new UnixDomainSocketEndPoint(DockerEngineStandIn.DefaultSocketPath), token);
                        return new NetworkStream(socket, ownsSocket: true);
                    }
                }) { BaseAddress = new Uri("http://docker") };
                var network = project + "_default";
                if (command == "down") {
                    foreach (var (service, _) in services)
                        Call(engine, HttpMethod.Delete, $"/containers/{project}_{service}_1?force=true", null, 404);
                    Call(engine, HttpMethod.Delete, "/networks/" + network, null, 404);
                    return 0;
                }

                if (JsonNode.Parse(Call(engine, HttpMethod.Get, "/networks"))!.AsArray().All(n => (string?)n!["Name"] != network))
                    Call(engine, HttpMethod.Post, "/networks/create", new JsonObject { ["Name"] = network, ["CheckDuplicate"] = true });
                foreach (var (service, image) in services) {
                    var filter = Uri.EscapeDataString(new JsonObject { ["reference"] = new JsonObject { [image] = true } }.ToJsonString());
                    if (JsonNode.Parse(Call(engine, HttpMethod.Get, "/images/json?filters=" + filter))!.AsArray().Count == 0)
                        Call(engine, HttpMethod.Post, "/images/create?fromImage=" + Uri.EscapeDataString(image));
                    var name = $"{project}_{service}_1";
                    Call(engine, HttpMethod.Post, "/containers/create?name=" + name,
                        new JsonObject { ["Image"] = image, ["HostConfig"] = new JsonObject { ["NetworkMode"] = network } }, 409);
                    Call(engine, HttpMethod.Post, $"/containers/{name}/start");
                    Console.Error.WriteLine($"{name} started");
                }
                return 0;
            }
            catch (Exception e) {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
        }

        /// <summary>(service, image) of each service of the file that names an image.</summary>
        private static List<(string, string)> Services(string path)
        {
            if (!File.Exists(path))
                throw new FileNotFoundException($"{path}: no such file");
            var yaml = new YamlStream();
            using (var reader = File.OpenText(path))
                yaml.Load(reader);
            if (yaml.Documents.FirstOrDefault()?.RootNode is not YamlMappingNode root
                || !root.Children.TryGetValue(new YamlScalarNode("services"), out var services) || services is not YamlMappingNode map)
                throw new FormatException($"{path}: no services");
            return map.Children
                .Where(s => s.Value is YamlMappingNode m && m.Children.ContainsKey(new YamlScalarNode("image")))
                .Select(s => (((YamlScalarNode)s.Key).Value!, ((YamlScalarNode)((YamlMappingNode)s.Value)[new YamlScalarNode("image")]).Value!))
                .ToList();
        }

        /// <summary>One engine call, returning the body; an error status other than the accepted one throws the engine's message.</summary>
        private static string Call(HttpClient engine, HttpMethod method, string target, JsonObject? body = null, int accepted = 0)
        {
            using var request = new HttpRequestMessage(method, target) { Content = body == null ? null : JsonContent.Create(body) };
            using var response = engine.Send(request);
            var text = response.Content.ReadAsStringAsync().Result;
            if ((int)response.StatusCode >= 400 && (int)response.StatusCode != accepted)
                throw new InvalidOperationException((string?)JsonNode.Parse(text)?["message"] ?? response.StatusCode.ToString());
            return text;
        }
    }
}
