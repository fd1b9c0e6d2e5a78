namespace PrirerenStd.Docker
{
    using System.Collections.Generic;
    using System.Linq;

    using global::Docker.DotNet.Models;

    using Newtonsoft.Json;

    /// <summary>
    /// A container's state as the engine reports it, plus NotFound and Unknown.
    /// </summary>
    public enum DockerContainerState
    {
        NotFound,

        Unknown,

        Created,

        Running,

        Paused,

        Restarting,

        Removing,

        Exited,

        Dead,
    }

    public enum RepositoryKind
    {
        Local,

        Gitlab,

        Github,

        Custom,
    }

    /// <summary>
    /// What a container is run from: image, network, arguments, variables, volumes, ports and limits.
    /// </summary>
    public class DockerContainerDescriptor
    {
        public string ContainerName { get; set; }

        public string Image { get; set; }

        public bool IsLocalImage { get; set; }

        public string Network { get; set; }

        public Dictionary<string, string> DoubleDashArguments { get; set; } = new Dictionary<string, string>();

        public Dictionary<string, string> SingleDashArguments { get; set; } = new Dictionary<string, string>();

        public Dictionary<string, string> EnvironmentVariable { get; set; } = new Dictionary<string, string>();

        /// <summary>Host path to container path.</summary>
        public Dictionary<string, string> Volumes { get; set; } = new Dictionary<string, string>();

        /// <summary>Host port to container port.</summary>
        public Dictionary<int, int> PortForwarding { get; set; } = new Dictionary<int, int>();

        /// <summary>In MiB.</summary>
        public int? MemoryLimit { get; set; }

        /// <summary>In CPUs.</summary>
        public double? CpuLimit { get; set; }

        /// <summary>The port forwarding as the engine takes it, e.g. "27017/tcp" to host port "27017".</summary>
        [JsonIgnore]
        public IDictionary<string, IList<PortBinding>> FormattedDockerPortForwarding =>
            this.PortForwarding.ToDictionary(p => $"{p.Value}/tcp", p => (IList<PortBinding>)new List<PortBinding> { new PortBinding { HostPort = p.Key.ToString() } });
    }

    public class DockerComposeDescriptor
    {
        public string DockerComposeFileName { get; set; }

        public RepositoryKind RepositoryKind { get; set; }

        public string DockerComposeRepositoryUrl { get; set; }

        public string? ContainerPrefixName { get; set; }
    }

    public class DockerFactory
    {
        public static DockerFactory Instance { get; } = new DockerFactory();

        /// <summary>The local MongoDB container.</summary>
        public DockerContainerDescriptor DefaultMongoDb => new DockerContainerDescriptor
        {
            ContainerName = "mongodb",
            Image = "mongo:7.0",
            Network = "prireren",
            PortForwarding = new Dictionary<int, int> { { 27017, 27017 } },
        };
    }
}
