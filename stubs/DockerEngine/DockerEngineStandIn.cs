// Stand-in of the Docker engine (no daemon runs here). This file holds the unix-socket listener and
// the engine routes that IxteTix's DockerController calls through Docker.DotNet: ping, container
// list/create/start/stop/remove, network list/create/remove and image pull/list. Containers,
// networks and images live in memory; nothing is really run or downloaded.
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace DockerEngine
{
    /// <summary>
    /// An in-memory engine that Docker.DotNet can talk to over a unix socket. Start it on a socket
    /// path, point <c>DockerClientConfiguration</c> at <see cref="Uri"/>, and stop it when done.
    /// </summary>
    public sealed class DockerEngineStandIn : IDisposable
    {
        /// <summary>The socket the engine listens on by default, as the callers hard-code it.</summary>
        public const string DefaultSocketPath = "/var/run/docker.sock";

        private sealed class Container
        {
            public string Id = NewId(), Name = "", Image = "", State = "created", Command = "";
            public string? Network;
            public List<string> HostPorts = new();
            public DateTimeOffset Created = DateTimeOffset.UtcNow;
        }

        private sealed record Network(string Id, string Name, string Driver, DateTime Created);

        private sealed record Image(string Id, DateTimeOffset Created);

        private static readonly string[] PredefinedNetworks = ["bridge", "host", "none"];

        /// <summary>Quotes in messages written as \" as the engine does, not \u0022.</summary>
        private static readonly JsonSerializerOptions JsonOptions = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        private readonly object _gate = new();
        private readonly List<Container> _containers = new();
        private readonly List<Network> _networks = new();
        private readonly Dictionary<string, Image> _images = new(); // by reference
        private readonly List<string> _requests = new();
        private readonly List<Socket> _clients = new();
        private Socket? _listener;

        private DockerEngineStandIn(string socketPath)
        {
            SocketPath = socketPath;
            foreach (var name in PredefinedNetworks)
                _networks.Add(new Network(NewId(), name, name == "none" ? "null" : name, DateTime.UtcNow));
        }

        /// <summary>The path of the unix socket.</summary>
        public string SocketPath { get; }

        /// <summary>The address to give Docker.DotNet, e.g. unix:///var/run/docker.sock.</summary>
        public Uri Uri => new("unix://" + SocketPath);

        /// <summary>Every request received so far, as "METHOD target", in order.</summary>
        public IReadOnlyList<string> Requests { get { lock (_gate) return _requests.ToList(); } }

        /// <summary>Starts listening on the socket path, replacing a stale socket file.</summary>
        public static DockerEngineStandIn Start(string socketPath = DefaultSocketPath)
        {
            var engine = new DockerEngineStandIn(socketPath);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(socketPath))!);
            File.Delete(socketPath);
            engine._listener = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
            engine._listener.Bind(new UnixDomainSocketEndPoint(socketPath));
            engine._listener.Listen(32);
            _ = engine.AcceptLoop(engine._listener);
            return engine;
        }

        /// <summary>Stops listening, closes open connections and deletes the socket file.</summary>
        public void Stop()
        {
            if (_listener == null)
                return;
            _listener.Dispose();
            _listener = null;
            lock (_clients) {
                foreach (var client in _clients)
                    client.Dispose();
                _clients.Clear();
            }
            File.Delete(SocketPath);
        }

        public void Dispose() => Stop();

        /// <summary>
        /// Adds a container as if it had been created earlier, in any engine state ("running",
        /// "exited", "created", ...); its image counts as present. Returns the container id.
        /// </summary>
        public string AddContainer(string name, string image, string state)
        {
            lock (_gate) {
                if (_containers.Any(c => c.Name == name))
                    throw new InvalidOperationException($"A container named {name} exists already");
                var container = new Container { Name = name, Image = image, State = state };
                _containers.Add(container);
                AddImage(image);
                return container.Id;
            }
        }

        /// <summary>Makes an image present locally, as if it had been pulled.</summary>
        public void AddImage(string image)
        {
            // The image id is random, unlike Docker, whose image id is the digest of the image
            // configuration.
            lock (_gate)
                _images.TryAdd(Reference(image), new Image("sha256:" + NewId(), DateTimeOffset.UtcNow));
        }

        /// <summary>The engine state of the named container ("running", "exited", ...); null if there is none.</summary>
        public string? GetState(string name)
        {
            lock (_gate)
                return _containers.FirstOrDefault(c => c.Name == name)?.State;
        }

        private async Task AcceptLoop(Socket listener)
        {
            while (true) {
                Socket client;
                try {
                    client = await listener.AcceptAsync();
                }
                catch (Exception) {
                    return; // the listener was stopped
                }
                lock (_clients)
                    _clients.Add(client);
                _ = Task.Run(() => Serve(client));
            }
        }

        private async Task Serve(Socket client)
        {
            try {
                await using var stream = new NetworkStream(client, ownsSocket: true);
                var connection = new HttpConnection(stream);
                while (await connection.ReadRequestAsync() is { } request) {
                    lock (_gate)
                        _requests.Add($"{request.Method} {request.Target}");
                    var (status, type, body) = Handle(request);
                    await connection.WriteResponseAsync(status, type, request.Method == "HEAD" ? "" : body);
                    if (request.Headers.TryGetValue("Connection", out var value) && value.Equals("close", StringComparison.OrdinalIgnoreCase))
                        break;
                }
            }
            catch (Exception) {
                // the client went away or sent something unreadable: drop the connection
            }
            finally {
                lock (_clients)
                    _clients.Remove(client);
            }
        }

        //= Routes ============================================================

        private (int, string, string) Handle(HttpRequest request)
        {
            // Clients may prefix the API version (/v1.45/containers/json); the routes are the same.
            var segments = Regex.Replace(request.Path, @"^/v[0-9.]+/", "/").Trim('/').Split('/');
            try {
                lock (_gate) {
                    return (request.Method, segments) switch {
                        ("GET" or "HEAD", ["_ping"]) => (200, "text/plain; charset=utf-8", "OK"),
                        ("GET", ["containers", "json"]) => ListContainers(request.Query),
                        ("POST", ["containers", "create"]) => CreateContainer(request.Query.GetValueOrDefault("name", ""), Parse(request.Body)),
                        ("POST", ["containers", var id, "start"]) => StartContainer(id),
                        ("POST", ["containers", var id, "stop"]) => StopContainer(id),
                        ("DELETE", ["containers", var id]) => RemoveContainer(id, Flag(request.Query, "force")),
                        ("GET", ["networks"]) => Json(200, _networks.Select(n => new { n.Name, n.Id, Created = n.Created.ToString("o"), Scope = "local", n.Driver })),
                        ("POST", ["networks", "create"]) => CreateNetwork(Parse(request.Body)),
                        ("DELETE", ["networks", var id]) => RemoveNetwork(id),
                        ("POST", ["images", "create"]) => PullImage(request.Query),
                        ("GET", ["images", "json"]) => ListImages(request.Query),
                        _ => Error(404, $"no route {request.Method} {request.Path}")
                    };
                }
            }
            catch (Exception e) when (e is JsonException or FormatException or ArgumentException or InvalidOperationException) {
                return Error(400, e.Message);
            }
        }

        private (int, string, string) ListContainers(Dictionary<string, string> query)
        {
            var filters = Filters(query);
            var names = filters.Remove("name", out var n) ? n : [];
            // Only the name filter is served; Docker also filters by status, label and more, which
            // here gives 400.
            if (filters.Count > 0)
                return Error(400, $"the filter {filters.Keys.First()} is not served here");
            // The name filter is a regular expression matched anywhere in "/name", so "db" also finds "db-backup".
            var all = Flag(query, "all");
            // Status holds no uptime, and exit code 0 for every exited container, unlike Docker,
            // which reports e.g. "Up 5 minutes" and the real exit code.
            return Json(200, _containers
                .Where(c => all || c.State == "running")
                .Where(c => names.Count == 0 || names.Any(pattern => Regex.IsMatch("/" + c.Name, pattern)))
                .Select(c => new {
                    c.Id,
                    Names = new[] { "/" + c.Name },
                    c.Image,
                    ImageID = _images.GetValueOrDefault(Reference(c.Image))?.Id ?? "",
                    c.Command,
                    Created = c.Created.ToUnixTimeSeconds(),
                    c.State,
                    Status = c.State switch { "running" => "Up", "exited" => "Exited (0)", "" => "", var s => char.ToUpper(s[0]) + s[1..] },
                    HostConfig = new { NetworkMode = c.Network ?? "default" }
                }));
        }

        private (int, string, string) CreateContainer(string name, JsonObject body)
        {
            name = name.TrimStart('/');
            var image = (string?)body["Image"];
            if (string.IsNullOrEmpty(image))
                return Error(400, "the container has no image");
            if (_containers.FirstOrDefault(c => name.Length > 0 && c.Name == name) is { } existing)
                return Error(409, $"the name {name} is already in use by container {existing.Id}");
            if (!_images.ContainsKey(Reference(image)))
                return Error(404, $"the image {Reference(image)} is not here");
            var hostConfig = body["HostConfig"] as JsonObject;
            var network = (string?)hostConfig?["NetworkMode"];
            if (!string.IsNullOrEmpty(network) && network != "default" && FindNetworks(network).Count == 0)
                return Error(404, $"there is no network {network}");

            var container = new Container {
                Image = image,
                Network = network,
                Command = string.Join(' ', (body["Cmd"] as JsonArray ?? new JsonArray()).Select(a => (string?)a)),
                HostPorts = (hostConfig?["PortBindings"] as JsonObject ?? new JsonObject())
                    .Select(p => p.Value).OfType<JsonArray>().SelectMany(bindings => bindings)
                    .Select(b => (string?)b?["HostPort"]).Where(p => !string.IsNullOrEmpty(p)).Select(p => p!).ToList()
            };
            // An unnamed container is named after the first 12 characters of its id, unlike
            // Docker, which makes up a random name.
            container.Name = name.Length > 0 ? name : container.Id[..12];
            _containers.Add(container);
            return Json(201, new { container.Id, Warnings = Array.Empty<string>() });
        }

        private (int, string, string) StartContainer(string id)
        {
            if (Find(id) is not { } container)
                return Error(404, $"there is no container {id}");
            if (container.State == "running")
                return (304, "", "");
            var port = _containers.Where(c => c != container && c.State == "running")
                .SelectMany(c => c.HostPorts).Intersect(container.HostPorts).FirstOrDefault();
            if (port != null)
                return Error(500, $"{container.Name} wants host port {port}, but that port is already allocated");
            container.State = "running";
            return (204, "", "");
        }

        private (int, string, string) StopContainer(string id)
        {
            if (Find(id) is not { } container)
                return Error(404, $"there is no container {id}");
            if (container.State is not ("running" or "paused" or "restarting"))
                return (304, "", "");
            // Stopping is immediate here, unlike Docker, which signals the process and waits for a
            // grace period before killing it.
            container.State = "exited";
            return (204, "", "");
        }

        private (int, string, string) RemoveContainer(string id, bool force)
        {
            if (Find(id) is not { } container)
                return Error(404, $"there is no container {id}");
            if (container.State == "running" && !force)
                return Error(409, $"container {container.Name} is running: stop it, or force its removal");
            _containers.Remove(container);
            return (204, "", "");
        }

        private (int, string, string) CreateNetwork(JsonObject body)
        {
            var name = (string?)body["Name"];
            if (string.IsNullOrEmpty(name))
                return Error(400, "the network has no name");
            if ((bool?)body["CheckDuplicate"] == true && _networks.Any(n => n.Name == name))
                return Error(409, $"a network named {name} exists already");
            var network = new Network(NewId(), name, (string?)body["Driver"] is { Length: > 0 } driver ? driver : "bridge", DateTime.UtcNow);
            _networks.Add(network);
            return Json(201, new { network.Id, Warning = "" });
        }

        private (int, string, string) RemoveNetwork(string id)
        {
            var matches = FindNetworks(id);
            if (matches.Count == 0)
                return Error(404, $"there is no network {id}");
            if (matches.Count > 1)
                return Error(400, $"{matches.Count} networks are named {id}");
            var network = matches[0];
            if (PredefinedNetworks.Contains(network.Name))
                return Error(403, $"the network {network.Name} is built in and stays");
            if (_containers.Any(c => c.State == "running" && (c.Network == network.Name || c.Network == network.Id)))
                return Error(403, $"the network {network.Name} still has running containers");
            _networks.Remove(network);
            return (204, "", "");
        }

        private (int, string, string) PullImage(Dictionary<string, string> query)
        {
            if (string.IsNullOrEmpty(query.GetValueOrDefault("fromImage")))
                return Error(400, "no image to pull (fromImage)");
            var reference = Reference(query["fromImage"], query.GetValueOrDefault("tag"));
            var known = _images.ContainsKey(reference);
            AddImage(reference);
            var at = reference.LastIndexOf(':');
            // The pull writes three fixed status lines and no layer progress, unlike Docker's pull
            // stream.
            var lines = new[] {
                new { status = $"pulling {reference[..at]}", id = reference[(at + 1)..] },
                new { status = $"image id {_images[reference].Id}", id = "" },
                new { status = known ? $"{reference} was here already" : $"{reference} pulled", id = "" }
            };
            return (200, "application/json", string.Concat(lines.Select(l => JsonSerializer.Serialize(l, JsonOptions) + "\r\n")));
        }

        private (int, string, string) ListImages(Dictionary<string, string> query)
        {
            var filters = Filters(query);
            var references = filters.Remove("reference", out var r) ? r : [];
            if (filters.Count > 0)
                return Error(400, $"the filter {filters.Keys.First()} is not served here");
            // "mongo:7.0" matches that tag only; "mongo" matches every tag of the repository.
            bool Matches(string reference, string pattern) =>
                Reference(pattern) == reference || reference.StartsWith(pattern + ":", StringComparison.Ordinal);
            // Size is always 0, unlike Docker, which reports the image's real size.
            return Json(200, _images
                .Where(i => references.Count == 0 || references.Any(p => Matches(i.Key, p)))
                .Select(i => new { i.Value.Id, ParentId = "", RepoTags = new[] { i.Key }, RepoDigests = Array.Empty<string>(), Created = i.Value.Created.ToUnixTimeSeconds(), Size = 0L, SharedSize = -1L, Containers = -1L }));
        }

        //= Helpers ===========================================================

        /// <summary>A container by full id, by name, or by a unique id prefix.</summary>
        private Container? Find(string idOrName) =>
            _containers.FirstOrDefault(c => c.Id == idOrName)
            ?? _containers.FirstOrDefault(c => c.Name == idOrName.TrimStart('/'))
            ?? (idOrName.Length > 0 && _containers.Where(c => c.Id.StartsWith(idOrName)).ToList() is [var only] ? only : null);

        /// <summary>Networks by full id, else by name, else by id prefix (names may be duplicated).</summary>
        private List<Network> FindNetworks(string idOrName)
        {
            var byId = _networks.Where(n => n.Id == idOrName).ToList();
            if (byId.Count > 0)
                return byId;
            var byName = _networks.Where(n => n.Name == idOrName).ToList();
            return byName.Count > 0 ? byName : _networks.Where(n => n.Id.StartsWith(idOrName)).ToList();
        }

        /// <summary>The "filters" query value: {"key":{"value":true}} or the older {"key":["value"]}.</summary>
        private static Dictionary<string, List<string>> Filters(Dictionary<string, string> query)
        {
            var result = new Dictionary<string, List<string>>();
            if (!query.TryGetValue("filters", out var json) || json.Length == 0)
                return result;
            foreach (var (key, value) in JsonNode.Parse(json)!.AsObject())
                result[key] = value is JsonArray array
                    ? array.Select(v => (string)v!).ToList()
                    : value!.AsObject().Where(p => (bool?)p.Value != false).Select(p => p.Key).ToList();
            return result;
        }

        /// <summary>An image reference with its tag, "latest" when none is given.</summary>
        private static string Reference(string image, string? tag = null)
        {
            if (!string.IsNullOrEmpty(tag))
                image += ":" + tag;
            return image.Contains('@') || image.LastIndexOf(':') > image.LastIndexOf('/') ? image : image + ":latest";
        }

        private static bool Flag(Dictionary<string, string> query, string name) =>
            query.TryGetValue(name, out var value) && (value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase));

        private static JsonObject Parse(string body) =>
            body.Trim().Length == 0 ? new JsonObject() : JsonNode.Parse(body)!.AsObject();

        private static (int, string, string) Json(int status, object value) =>
            (status, "application/json", JsonSerializer.Serialize(value, JsonOptions));

        private static (int, string, string) Error(int status, string message) => Json(status, new { message });

        private static string NewId() => RandomNumberGenerator.GetHexString(64, lowercase: true);
    }
}
