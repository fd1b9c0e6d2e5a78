/*
 * Drives a local Docker engine and docker-compose stacks. The DockerClient property lazily builds
 * one shared client over the platform's socket or named pipe. Most entry points first await
 * Initialize, which pings the engine once per process. Container methods layer on each other:
 * RestartSafeAsync falls back to ResetSafeAsync, which removes the container through
 * RemoveDockerContainerFromName until it is gone and then recreates it with RunContainerAsync.
 * Compose stacks are started by running docker-compose commands, directly or by writing them into
 * a pipe file; their services are read back from the YAML into a static dictionary and checked by
 * name prefix. The Make* methods build equivalent docker CLI strings, and the Sync Version
 * wrappers block on the async methods from the thread pool.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Docker.DotNet;
using Docker.DotNet.Models;
using PrirerenStd.Docker;
using PrirerenStd.Serialization.Json;
using PrirerenStd.SystemExt;
using IxteTix.Shell;
using LibGit2Sharp;
using LibGit2Sharp.Handlers;
using NLog;
using YamlDotNet.RepresentationModel;

namespace IxteTix.Docker;

public static class DockerController
{
    /// <summary>
    /// Maps each compose descriptor to the (service name, image) pairs parsed from its compose
    /// file. SafeRunDockerComposeAsync writes an entry after a successful up, overwriting any
    /// earlier entry for an equal descriptor.
    /// </summary>
    private static readonly Dictionary<DockerComposeDescriptor, List<(string, string)>> _dockerComposeDictionary = new();
    private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Used only to pretty-print the descriptor when RunContainerAsync logs what it is about to
    /// run.
    /// </summary>
    private static JsonSerializer<DockerContainerDescriptor> _jsonSerializer = new JsonSerializer<DockerContainerDescriptor>();

    /// <summary>
    /// Static and never reset, so the ping in Initialize runs at most once per process.
    /// </summary>
    private static bool _isInitialize;

    /// <summary>
    /// The flag is set before the ping, so only the first caller can receive the exception thrown
    /// below; every later call returns at once, whether or not that ping succeeded.
    /// </summary>
    private static async Task Initialize()
    {
        if (_isInitialize)
        {
            return;
        }

        Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-us");
        _isInitialize = true;

        (bool isStarted, string reason) = await IsDockerInstalledAndInitialized();
        if (!isStarted)
        {
            throw new Exception(reason);
        }
    }

    private static DockerClient? _dockerClient;

    /// <summary>
    /// The client is built on the first access and shared by every call site. Only Linux (unix
    /// socket) and Windows (named pipe) are handled.
    /// </summary>
    private static DockerClient DockerClient
    {
        get
        {
            // The ??= means the first matching platform creates the client and every later access
            // reuses the cached instance.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                return _dockerClient ??= new DockerClientConfiguration(
                        new Uri("unix:///var/run/docker.sock"))
                    .CreateClient();
            }

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return _dockerClient ??= new DockerClientConfiguration(
                        new Uri("npipe://./pipe/docker_engine"))
                    .CreateClient();
            }

            // Any other OS gets this exception on every access, so every engine call fails there.
            throw new NotImplementedException();

        }
    }


    #region Docker specifics

    /// <summary>
    /// Looks the container up by exact name and maps it to a state; parse failures are appended to
    /// logs when a list is passed.
    /// </summary>
    public static async Task<DockerContainerState> GetContainerStateAsync(DockerContainerDescriptor descriptor, List<string>? logs = null)
    {
        await Initialize();

        ContainerListResponse? container = await GetContainerAsync(descriptor.ContainerName);
        return GetStateFromContainer(container, logs);
    }

    /// <summary>
    /// Maps the engine's lowercase State text to the enum by capitalising the first letter:
    /// "running" becomes "Running", which parses to DockerContainerState.Running. A null container
    /// gives NotFound, and any text that is not an enum member gives Unknown.
    /// </summary>
    private static DockerContainerState GetStateFromContainer(ContainerListResponse? container, List<string>? logs = null)
    {
        if (container == null)
        {
            return DockerContainerState.NotFound;
        }

        try
        {
            // Enum.Parse is case-sensitive by default, which is why the first letter is raised
            // first. An empty State makes FirstCharToUpper throw IndexOutOfRangeException, which
            // the catch turns into Unknown.
            return Enum.Parse<DockerContainerState>(FirstCharToUpper(container.State));
        }
        catch (Exception e)
        {
            logs?.Add($"Impossible to parse {container?.State} in DockerContainerState");
            return DockerContainerState.Unknown;
        }
    }

    /// <summary>
    /// Only the first character changes case: "exited" becomes "Exited", and "Exited" stays as it
    /// is.
    /// </summary>
    private static string FirstCharToUpper(string inputString)
    {
        return inputString[0].ToString().ToUpper() + inputString.Substring(1);
    }

    /// <summary>
    /// Docker's name filter matches parts of names, so asking for "db" can also return "db-backup".
    /// The exact comparison below keeps only the container whose first name matches.
    /// </summary>
    public static async Task<ContainerListResponse?> GetContainerAsync(string containerName)
    {
        await Initialize();
        IList<ContainerListResponse>? containers = await GetContainerByFilterAsync(new Dictionary<string, IDictionary<string, bool>>()
        {
            {
                "name", new Dictionary<string, bool>
                {
                    { containerName, true }
                }
            }
        });

        // The engine reports names with a leading slash, for example "/db", so it is trimmed
        // before comparing. Only Names[0] is checked.
        return containers.FirstOrDefault(x => x.Names[0].TrimStart('/') == containerName);
    }

    /// <summary>
    /// Returns null when no container carries exactly that name.
    /// </summary>
    internal static async Task<string?> GetContainerIdAsync(DockerContainerDescriptor descriptor)
    {
        ContainerListResponse? container = await GetContainerAsync(descriptor.ContainerName);
        return container?.ID;
    }

    /// <summary>
    /// Runs the async version on the thread pool and blocks the caller until it finishes.
    /// GetAwaiter().GetResult() rethrows the original exception rather than an AggregateException.
    /// </summary>
    public static void RestartSafe(DockerContainerDescriptor descriptor)
    {
        Task.Run(async () => await RestartSafeAsync(descriptor)).GetAwaiter().GetResult();
    }

    /// <summary>
    /// A running container is left alone. In every other state the existing container is started;
    /// if the start throws, or the container is not Running within the wait, the catch removes and
    /// recreates it through ResetSafeAsync. For NotFound the start call fails because no container
    /// has that name, so that case always ends in the recreate path.
    /// </summary>
    public static async Task RestartSafeAsync(DockerContainerDescriptor descriptor)
    {
        await Initialize();

        DockerContainerState state = await GetContainerStateAsync(descriptor);
        switch (state)
        {
            case DockerContainerState.Running:
                break;
            case DockerContainerState.NotFound:
            case DockerContainerState.Created:
            case DockerContainerState.Exited:
            case DockerContainerState.Dead:
            default:
                try
                {
                    await StartExistingContainer(descriptor);
                    // Fixed one-second pause before the state is first polled.
                    Thread.Sleep(1000);

                    // The predicate calls the blocking GetContainerState. A false result is turned
                    // into an exception so that it reaches the same recreate path as a failed
                    // start.
                    if (!await TaskExt.WaitUntil(() => GetContainerState(descriptor) == DockerContainerState.Running, TimeSpan.FromSeconds(1)))
                    {
                        throw new Exception($"Failed to start safe {descriptor.ContainerName}");
                    }
                }
                catch (Exception e)
                {
                    // Handles both engine errors and the exception thrown just above. The message
                    // thrown afterwards names the first error as well as the failed reset.
                    await ResetSafeAsync(descriptor);

                    if (!await TaskExt.WaitUntil(() => GetContainerState(descriptor) == DockerContainerState.Running, TimeSpan.FromSeconds(2)))
                    {
                        throw new Exception($"First error : {e.Message} then Failed to reset safe {descriptor.ContainerName}");
                    }
                }
                break;
        }
    }

    /// <summary>
    /// First gives WaitUntil the IsPingValid predicate with a 3-second and a 500 ms span. If that
    /// reports failure, one more direct ping is made so that the engine's error message can go into
    /// the returned reason.
    /// </summary>
    public static async Task<(bool, string)> IsDockerInstalledAndInitialized(bool forceWrongCommand = false)
    {
        if (await TaskExt.WaitUntil(() => Task.Run(async () => await IsPingValid()).GetAwaiter().GetResult(), TimeSpan.FromSeconds(3), TimeSpan.FromMilliseconds(500)))
        {
            return (true, "");
        }

        try
        {
            // The ping is repeated outside IsPingValid because that method hides the exception,
            // and its message is needed below.
            await DockerClient.System.PingAsync();
            return (true, "");
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
            return (false, "Docker is probably not started or not installed, error message: " + e.Message);
        }
    }

    /// <summary>
    /// Turns any exception into false so the method can serve as a polling predicate.
    /// </summary>
    internal static async Task<bool> IsPingValid()
    {
        try
        {
            await DockerClient.System.PingAsync();
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Runs docker-compose down for the descriptor's file. Without pipePath, the file is taken from
    /// the current directory and the command runs directly. With pipePath, only the file name is
    /// used and the command is written into the pipe file. Returns false only when Execute throws;
    /// the exit code is not read here.
    /// </summary>
    public static async Task<bool> StopDockerComposeAsync(DockerComposeDescriptor descriptor, string? pipePath = null)
    {
        // Path.GetDirectoryName(null) returns null, so a missing pipePath falls back to the
        // current directory. Example: pipePath "/tmp/cmd.pipe" gives folder "/tmp".
        string? folder = Path.GetDirectoryName(pipePath) ??
                                 Directory.GetCurrentDirectory();
        string dockerComposeFilePath = pipePath == null ? $"{folder}{Path.DirectorySeparatorChar}{descriptor.DockerComposeFileName}" : descriptor.DockerComposeFileName;
        string downComposeCommand = $"docker-compose -f {dockerComposeFilePath} down";

        await Initialize();

        try
        {
            ShellFactory.GetShell().Execute(pipePath == null ? downComposeCommand : GetPipeCommand(downComposeCommand, pipePath), out string? error, out int exitCode);

            return true;
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            return false;
        }
    }

    /// <summary>
    /// Gitlab descriptors first clone the repository next to the target folder and copy its
    /// contents (without .git) into the folder, then continue as Local. Local runs down and then up
    /// -d, throws on a nonzero exit code, records the services parsed from the file, and reports
    /// whether the expected number of containers is running. Github, Custom and any other kind
    /// throw.
    /// </summary>
    public static async Task<bool> SafeRunDockerComposeAsync(DockerComposeDescriptor descriptor, string? pipePath = null)
    {
        await Initialize();

        string? folder = Path.GetDirectoryName(pipePath) ??
                                 Directory.GetCurrentDirectory();

        IShell shell;
        string dockerComposeFilePath;
        string upComposeCommand;
        string error;
        int exitCode;

        switch (descriptor.RepositoryKind)
        {
            case RepositoryKind.Gitlab:
                Console.WriteLine(folder);
                // Example: a repository URL ending in "/stack" called from an assembly named "App"
                // gives "<folder>/stack-App". GetCallingAssembly is the assembly that called this
                // method.
                string tempFolder = $"{folder}{Path.DirectorySeparatorChar}{descriptor.DockerComposeRepositoryUrl.Split("/").Last()}-{AssemblyName.GetAssemblyName(Assembly.GetCallingAssembly().Location).Name}";
                Console.WriteLine(tempFolder);
                // A clone left from an earlier run is removed first; deletion errors are ignored
                // and the clone below proceeds anyway.
                if (Directory.Exists(tempFolder))
                {
                    try
                    {
                        DeleteDirectory(tempFolder);
                    }
                    catch { }
                }

                string testAccessToken = "<GITLAB_ACCESS_TOKEN>";
                string testUsername = "<GITLAB_USERNAME>";

                Directory.CreateDirectory(tempFolder);

                // The provider answers every credential request made during the clone with the
                // same username and password pair.
                var cloneOptions = new CloneOptions
                {
                    FetchOptions = { CredentialsProvider = (_, _, _) =>
                        new UsernamePasswordCredentials { Username = testUsername, Password = testAccessToken } }
                };

                Repository.Clone(descriptor.DockerComposeRepositoryUrl, tempFolder, cloneOptions);
                // Copying into folder puts the compose file where the Local branch looks for it:
                // folder plus DockerComposeFileName.
                CopyDirectory(tempFolder, folder);

                // Falls through to the Local case so a cloned stack is started by the same down,
                // up and check sequence.
                goto case RepositoryKind.Local;
            case RepositoryKind.Github:
            case RepositoryKind.Custom:
            default:
                throw new NotImplementedException();
            case RepositoryKind.Local:
                shell = ShellFactory.GetShell();
                dockerComposeFilePath = pipePath == null ? $"{folder}{Path.DirectorySeparatorChar}{descriptor.DockerComposeFileName}" : descriptor.DockerComposeFileName;
                upComposeCommand = $"docker-compose -f {dockerComposeFilePath} up -d";
                // Stopping first lets up -d start from a clean state; the result of the stop is
                // not checked.
                await StopDockerComposeAsync(descriptor, pipePath);

                shell.Execute(pipePath == null ? upComposeCommand : GetPipeCommand(upComposeCommand, pipePath), out error, out exitCode);
                if (exitCode != 0)
                {
                    throw new Exception("Impossible to run docker compose : " + error);
                }

                Console.WriteLine(dockerComposeFilePath);
                // With pipePath set this is only the file name, so the YAML is read relative to
                // this process's current directory.
                List<(string, string)> containerList = FromYamlDockerComposeToContainerList(dockerComposeFilePath);
                _dockerComposeDictionary[descriptor] = containerList;

                _logger.Info("Try to start following containers : " + containerList.ToJson(true));
                Thread.Sleep(500);

                // The expected count is the number of services that declare an image key. Services
                // without one are not counted, but their containers can still match the prefix
                // filter.
                return await IsDockerComposeRunningAsync(descriptor, containerList.Count);
        }
    }

    /// <summary>
    /// Example: command "docker-compose -f a.yml down" and pipe "/tmp/p" give echo "docker-compose
    /// -f a.yml down" &gt; /tmp/p.
    /// </summary>
    private static string GetPipeCommand(string command, string pipePath)
    {
        return $"echo \"{command}\" > {pipePath}";
    }

    /// <summary>
    /// Reads the first YAML document and returns (service, image) for every service under
    /// "services" that has an image key. Example: web with image nginx and worker with only build
    /// gives [("web","nginx")]. A missing file, a missing services key or a node of an unexpected
    /// type is printed, and the list is returned as it stands, so a missing file gives an empty
    /// list.
    /// </summary>
    public static List<(string, string)> FromYamlDockerComposeToContainerList(string dockerComposeYml)
    {
        List<(string, string)> containerList = new();
        try
        {
            using StreamReader reader = new StreamReader(dockerComposeYml);
            YamlStream stream = new();
            stream.Load(reader);
            YamlMappingNode mapping = (YamlMappingNode)stream.Documents[0].RootNode;
            YamlMappingNode? services = (YamlMappingNode)mapping.Children[new YamlScalarNode("services")];
            containerList.AddRange(
                from serviceNode in services.Children
                let serviceName = ((YamlScalarNode)serviceNode.Key).Value
                let serviceData = (YamlMappingNode)serviceNode.Value
                where serviceData.Children.ContainsKey(new YamlScalarNode("image"))
                let image = ((YamlScalarNode)serviceData.Children[new YamlScalarNode("image")]).Value
                select (serviceName!, image));
        }
        catch (Exception e)
        {
            Console.WriteLine($"Impossible to parse {dockerComposeYml}, exception : {e.Message}");
        }

        return containerList;
    }

    /// <summary>
    /// True only when the number of Running containers under the prefix equals containersCount and
    /// no matched container is in any other state. Example: count 2 with three running matches
    /// gives false, and two running plus one exited also gives false.
    /// </summary>
    public static async Task<bool> IsDockerComposeRunningAsync(DockerComposeDescriptor descriptor, int containersCount)
    {
        await Initialize();
        Dictionary<string, DockerContainerState>? states = await GetDockerComposeStateAsync(descriptor);
        if (states == null || states.Count(x => x.Value == DockerContainerState.Running) != containersCount)
        {
            return false;
        }

        return states.Values.All(state => state == DockerContainerState.Running);
    }

    /// <summary>
    /// The name filter matches parts of names, so any container whose name contains the prefix is
    /// included. Keys are the raw first names with the leading slash. The result is never null
    /// here, although the signature allows it.
    /// </summary>
    public static async Task<Dictionary<string, DockerContainerState>?> GetDockerComposeStateAsync(DockerComposeDescriptor descriptor)
    {
        await Initialize();

        if (descriptor.ContainerPrefixName == null)
        {
            throw new Exception("Prefix cannot be null");
        }

        Dictionary<string, IDictionary<string, bool>>? filters = new();

        filters.Add("name", new Dictionary<string, bool>
        {
            { descriptor.ContainerPrefixName, true }
        });

        Dictionary<string, DockerContainerState> states = new();
        foreach (ContainerListResponse container in await GetContainerByFilterAsync(
                     filters))
        {
            // A container is keyed by its first name only, so a later entry with the same first
            // name overwrites an earlier one.
            states[container.Names[0]] = GetStateFromContainer(container);
        }

        return states;
    }

    /// <summary>
    /// All = true includes stopped containers, so Exited and Created containers are reported
    /// instead of looking absent.
    /// </summary>
    public static async Task<IList<ContainerListResponse>> GetContainerByFilterAsync(Dictionary<string, IDictionary<string, bool>> filter)
    {
        await Initialize();
        return await DockerClient.Containers.ListContainersAsync(
            new ContainersListParameters()
            {
                Filters = filter,
                All = true,
            });
    }

    /// <summary>
    /// Deletes depth first. File attributes are reset to Normal before each delete because a
    /// read-only file cannot be deleted on Windows, and git object files are often read-only.
    /// </summary>
    private static void DeleteDirectory(string directory)
    {
        foreach (string subdir in Directory.EnumerateDirectories(directory))
        {
            DeleteDirectory(subdir);
        }

        foreach (string fileName in Directory.EnumerateFiles(directory))
        {
            var fileInfo = new FileInfo(fileName);
            fileInfo.Attributes = FileAttributes.Normal;
            fileInfo.Delete();
        }

        Directory.Delete(directory);
    }

    /// <summary>
    /// Paths are mapped by string replacement of sourceDir, so sourceDir must not appear again
    /// later in the path. The repository's own .git folder is skipped.
    /// </summary>
    private static void CopyDirectory(string sourceDir, string targetDir)
    {
        // The directory tree is created first so that every file copy below has a target folder.
        // Example: source "/w/stack-App" and target "/w" map "/w/stack-App/conf" to "/w/conf".
        foreach (string dirPath in Directory.GetDirectories(sourceDir, "*", SearchOption.AllDirectories))
        {
            // Compares the first segment of the relative path, so .git and everything beneath it
            // are skipped.
            if (Path.GetRelativePath(sourceDir, dirPath).Split(Path.DirectorySeparatorChar)[0] == ".git") continue;
            Directory.CreateDirectory(dirPath.Replace(sourceDir, targetDir));
        }

        foreach (string newPath in Directory.GetFiles(sourceDir, "*.*", SearchOption.AllDirectories))
        {
            if (Path.GetRelativePath(sourceDir, newPath).Split(Path.DirectorySeparatorChar)[0] == ".git") continue;
            var fileInfo = new FileInfo(newPath);
            fileInfo.Attributes = FileAttributes.Normal;
            // Overwrites existing target files. The source file's flags are cleared before it is
            // copied.
            fileInfo.CopyTo(newPath.Replace(sourceDir, targetDir), true);
        }
    }

    /// <summary>
    /// Starts bash or PowerShell in folderPath, writes the command to its standard input and closes
    /// the input so the shell ends after running it. A nonzero exit code throws with the captured
    /// stderr text.
    /// </summary>
    public static string ExecuteShellCommandInFolder(string folderPath, string shellCommand)
    {
        ProcessStartInfo start = new ProcessStartInfo
        {
            FileName = ShellFactory.IsLinux ? "/bin/bash" : "powershell.exe",
            WorkingDirectory = folderPath,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            CreateNoWindow = true
        };

        using (Process? process = new Process())
        {
            process.StartInfo = start;
            process.Start();

            process.StandardInput.WriteLine(shellCommand);

            process.StandardInput.Flush();
            process.StandardInput.Close();

            // stderr is read while stdout is, so a process that fills the stderr buffer first
            // does not block.
            Task<string> stderrReading = process.StandardError.ReadToEndAsync();
            // Keeps only the output after the last occurrence of the command text. If the text
            // never appears, Split returns one element and the whole output is returned.
            string result = process.StandardOutput.ReadToEnd().Split(shellCommand??"").Last();
            string stderr = stderrReading.Result;
            process.WaitForExit();
            if (process.ExitCode != 0)
            {
                throw new Exception(stderr);
            }

            return result;
        }
    }

    /// <summary>
    /// Starts an existing container by name and returns the client's result. It does not create a
    /// container that is missing.
    /// </summary>
    internal static async Task<bool> StartExistingContainer(DockerContainerDescriptor descriptor)
    {
        await Initialize();
        return await DockerClient.Containers.StartContainerAsync(descriptor.ContainerName, new ContainerStartParameters());
    }
    
    /// <summary>
    /// Ensures the network exists and has no duplicates, pulls the image unless it is local, then
    /// creates the container, or reuses one with the same name on a 409 Conflict, and starts it.
    /// When the start reports the name already in use, the container is removed, the method waits
    /// for Exited, and then retries once with isInternalRun set.
    /// </summary>
    public static async Task<bool> RunContainerAsync(DockerContainerDescriptor descriptor, bool isInternalRun=false)
    {
        Console.WriteLine("Running following docker : " + _jsonSerializer.ToJsonString(descriptor, true));
        await Initialize();
        
        if (!await IsNetworkExist(descriptor.Network))
        {
            await CreateBridgeNetworkAsync(descriptor.Network);
        }
        
        await CleanUselessNetworksAsync(descriptor);

        if (!descriptor.IsLocalImage)
        {
            await PullImageAsync(descriptor.Image);
        }

        // These arguments become Cmd, which replaces the image's default command. Double-dash
        // arguments come first: {"port":"80"} gives "--port=80", and {"v":""} in the single-dash
        // set gives "-v".
        var arguments = MakeDoubleDashArgsOption(descriptor.DoubleDashArguments);
        arguments.AddRange(MakeSingleDashArgsOption(descriptor.SingleDashArguments));
        CreateContainerParameters parameters = new CreateContainerParameters
        {
            Image = descriptor.Image,
            Name = descriptor.ContainerName,
            HostConfig = new HostConfig()
            {
                NetworkMode = descriptor.Network,

                PortBindings = descriptor.FormattedDockerPortForwarding
            },
            Env = descriptor.EnvironmentVariable.Select(e => e.Key + "=" + e.Value).ToList(),
            Cmd = arguments
        };

        if (descriptor.Volumes.Any())
        {
            // Each entry becomes "host:container", with the dictionary key as the host side.
            parameters.HostConfig.Binds = descriptor.Volumes.Select(v => v.Key + ":" + v.Value).ToList();
        }

        if (descriptor.MemoryLimit != null)
        {
            // MemoryLimit is in MiB: 512 becomes 512*1024*1024 = 536870912 bytes.
            parameters.HostConfig.Memory = (long)descriptor.MemoryLimit.Value * 1024 * 1024;
        }

        if (descriptor.CpuLimit != null)
        {
            // CpuLimit counts CPUs: 1.5 becomes 1500000000 NanoCPUs.
            parameters.HostConfig.NanoCPUs = (long)(descriptor.CpuLimit * Math.Pow(10, 9));
        }

        string containerId = null;

        try
        {
            var result = await DockerClient.Containers.CreateContainerAsync(parameters);
            containerId = result.ID;
        }
        catch (DockerApiException e)
        {
            //The container already exists
            if (e.StatusCode != System.Net.HttpStatusCode.Conflict)
            {
                throw;
            }
        }

        // Reached after a Conflict, when the create call gave no ID; the existing container is
        // found by its exact name.
        if (string.IsNullOrEmpty(containerId))
        {
            containerId = (await GetContainerAsync(descriptor.ContainerName)).ID;
        }

        try
        {
            return await DockerClient.Containers.StartContainerAsync(containerId, new ContainerStartParameters());
        }
        catch (DockerApiException e)
        {
            // Only the retry pass treats a name or port already in use as "already running" and
            // reports success.
            if (isInternalRun)
            {
                if (e.Message.Contains("already in use by container") || e.Message.Contains("Ports are not available") || e.Message.Contains("port is already allocated"))
                {
                    _logger.Warn($"{descriptor.ContainerName} seems to be already running, skipping start");
                    return true;
                }
            }
            
            if (!e.Message.Contains("already in use by container"))
            {
                throw;
            }

            // Removing the container and calling again with isInternalRun true allows exactly one
            // retry. On that pass the same message returns true through the branch above instead
            // of recursing again.
            await RemoveDockerContainerAsync(descriptor);
            await TaskExt.WaitUntil(() => GetContainerState(descriptor) == DockerContainerState.Exited, TimeSpan.FromSeconds(2), TimeSpan.FromMilliseconds(200));
            return await RunContainerAsync(descriptor, true);
        }
    }

    /// <summary>
    /// Docker allows several networks to share a name. The first one in the engine's list is kept
    /// and the others are deleted.
    /// </summary>
    private static async Task CleanUselessNetworksAsync(DockerContainerDescriptor dockerContainerDescriptor)
    {
        IList<NetworkResponse> networkResponses = await ListNetworksAsync();
        var specificNetworksResponse = networkResponses.Where(x => x.Name == dockerContainerDescriptor.Network).ToList();

        if (specificNetworksResponse.Count > 1)
        {
            foreach (var toDelete in specificNetworksResponse.Skip(1))
            {
                await DockerClient.Networks.DeleteNetworkAsync(toDelete.ID);
            }
        }
    }

    /// <summary>
    /// Pulls by name. Progress messages are discarded, and the await completes when the engine
    /// finishes the pull.
    /// </summary>
    public static async Task PullImageAsync(string imageName)
    {
        await Initialize();
        await DockerClient.Images.CreateImageAsync(new ImagesCreateParameters()
        {
            FromImage = imageName
        }, null, new Progress<JSONMessage>());
    }

    /// <summary>
    /// Uses the engine's reference filter; true when at least one local image matches imageName.
    /// </summary>
    public static async Task<bool> IsImageExistsLocally(string imageName)
    {
        await Initialize();
        Dictionary<string, IDictionary<string, bool>>? filters = new Dictionary<string, IDictionary<string, bool>>()
        {
            {
                "reference", new Dictionary<string, bool>()
                {
                    { imageName, true }
                }
            }
        };

        var images = await DockerClient.Images.ListImagesAsync(new ImagesListParameters()
        {
            Filters = filters
        });

        return images.Any();
    }

    /// <summary>
    /// Blocking wrapper; see RestartSafe for how it waits.
    /// </summary>
    public static void ResetSafe(DockerContainerDescriptor descriptor, bool restartedWithLog = false)
    {
        Task.Run(async () => await ResetSafeAsync(descriptor, restartedWithLog)).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Removes the container, repeating the removal every 500 ms until the state is NotFound, and
    /// then recreates it with RunContainerAsync. If it is not Running after creation and a second
    /// check 500 ms later, the whole reset runs once more with restartedWithLog set. The second
    /// failure throws with the Log1–Log4 lines gathered so far.
    /// </summary>
    public static async Task ResetSafeAsync(DockerContainerDescriptor descriptor, bool restartedWithLog = false)
    {
        await Initialize();

        string log = "";
        List<string> stateLogs = new List<string>();

        await RemoveDockerContainerAsync(descriptor);
        DockerContainerState state = await GetContainerStateAsync(descriptor, stateLogs);
        log += $"Log1: {descriptor.ContainerName} {Enum.GetName(state)} ({String.Join(',', stateLogs)})\n";
        stateLogs.Clear();

        // The loop has no count limit. It ends when the container is gone, or when
        // RemoveDockerContainerAsync throws because a removal reported failure.
        while (state != DockerContainerState.NotFound)
        {
            await RemoveDockerContainerAsync(descriptor);
            Thread.Sleep(500);
            state = await GetContainerStateAsync(descriptor, stateLogs);
            log += $"Log2: {descriptor.ContainerName} {Enum.GetName(state)} ({String.Join(',', stateLogs)})\n";
            stateLogs.Clear();
        }

        if (await GetContainerStateAsync(descriptor, stateLogs) != DockerContainerState.NotFound)
        {
            throw new Exception("Impossible to remove previous container, log : " + log);
        }

        Console.WriteLine(log);
        await RunContainerAsync(descriptor);
        var newState = await GetContainerStateAsync(descriptor, stateLogs);
        log += $"Log3:{newState} ({String.Join(',', stateLogs)})\n";
        stateLogs.Clear();

        if (newState != DockerContainerState.Running)
        {
            Thread.Sleep(500);
            DockerContainerState state2 = await GetContainerStateAsync(descriptor, stateLogs);
            log += $"Log4:{Enum.GetName(state2)} ({String.Join(',', stateLogs)})\n";
            stateLogs.Clear();
            if (state2 != DockerContainerState.Running)
            {
                if (!restartedWithLog)
                {
                    // Second and final attempt; if it also fails it throws with its own log.
                    await ResetSafeAsync(descriptor, true);
                }
                else
                {
                    throw new Exception($"Failed to reset safe (docker start, state={state2}) Log:\n{log}");
                }
            }
        }
    }

    /// <summary>
    /// Throws when the removal reports failure; a container that is already absent counts as
    /// success.
    /// </summary>
    public static async Task RemoveDockerContainerAsync(DockerContainerDescriptor descriptor)
    {
        await Initialize();

        if (!await RemoveDockerContainerFromName(descriptor.ContainerName))
        {
            throw new Exception("Impossible to stop " + descriptor.ContainerName);
        }
    }

    /// <summary>
    /// Returns true when no container has the name. A running container is stopped first; if the
    /// stop call returns false, the method polls up to 2 seconds for Exited and force-removes it if
    /// it never gets there. Every other state, including Exited, Created and Unknown, goes straight
    /// to the forced removal at the end.
    /// </summary>
    public static async Task<bool> RemoveDockerContainerFromName(string name)
    {
        await Initialize();

        ContainerListResponse? container = await GetContainerAsync(name);

        if (container == null)
        {
            return true;
        }

        Console.WriteLine(Enum.GetName(GetStateFromContainer(container)));

        switch (GetStateFromContainer(container))
        {
            case DockerContainerState.NotFound:
                return true;
            case DockerContainerState.Running:
                if (!await StopContainerAsync(container))
                {
                    // Each poll reads the container again from the engine, so the checks below see
                    // its current state.
                    await TaskExt.WaitUntil(() => GetStateFromContainer(container = GetContainerAsync(name).Result) == DockerContainerState.Exited, TimeSpan.FromSeconds(2), TimeSpan.FromMilliseconds(200));

                    if (GetStateFromContainer(container) != DockerContainerState.Exited)
                    {
                        try
                        {
                            // After the re-read, container can be null.
                            // GetStateFromContainer(null) gives NotFound, which returns here
                            // before container.ID is used.
                            if (GetStateFromContainer(container) == DockerContainerState.NotFound)
                            {
                                return true;
                            }

                            await DockerClient.Containers.RemoveContainerAsync(container.ID, new ContainerRemoveParameters()
                            {
                                Force = true
                            });
                            Console.WriteLine("Force remove");
                            // Success is confirmed by reading the container again rather than
                            // trusting the remove call.
                            return GetStateFromContainer(await GetContainerAsync(name)) == DockerContainerState.NotFound;
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e);
                            return false;
                        }
                    }
                }

                break;
        }

        // Force = true removes the container even if it is still running.
        try
        {
            await DockerClient.Containers.RemoveContainerAsync(container.ID, new ContainerRemoveParameters()
            {
                Force = true
            });
            return true;
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            return false;
        }
    }

    public static async Task<bool> StopContainerAsync(DockerContainerDescriptor descriptor)
    {
        await Initialize();
        // Resolves the descriptor to a container by exact name; a missing container gives false
        // from the overload below.
        return await StopContainerAsync(await GetContainerAsync(descriptor.ContainerName));
    }

    internal static async Task<bool> StopContainerAsync(ContainerListResponse? container)
    {
        await Initialize();
        return container != null && await StopContainerAsync(container.ID);
    }

    internal static async Task<bool> StopContainerAsync(string containerId)
    {
        await Initialize();
        Console.WriteLine("Stopping..");
        // Uses default stop parameters, so the engine's default stop timeout applies.
        return await DockerClient.Containers.StopContainerAsync(containerId, new ContainerStopParameters());
    }

    /// <summary>
    /// Only removes the container; it does not recreate it.
    /// </summary>
    public static async Task CleanSafeAsync(DockerContainerDescriptor descriptor)
    {
        await Initialize();
        await RemoveDockerContainerAsync(descriptor);
    }

    /// <summary>
    /// Example: name "db" with checkRunning false gives docker ps --filter "name=db" -a, which also
    /// lists stopped containers.
    /// </summary>
    public static string MakeStatusCommand(DockerContainerDescriptor descriptor, bool checkRunning)
    {
        return $"docker ps --filter \"name={descriptor.ContainerName}\"" + (checkRunning ? "" : " -a");
    }

    /// <summary>
    /// Builds the docker run line from the descriptor. Host volume paths are placed under a fixed
    /// per-platform root plus the container name, and the dictionary key is not used. Example on
    /// Linux: name "db" and container path "/data" give -v /var/docker/db/data:/data.
    /// </summary>
    public static string MakeRunCommand(DockerContainerDescriptor descriptor)
    {
        string volumeOption = "";
        if (descriptor.Volumes.Count > 0)
        {
            string siteDockerFolderPath = "/var/docker";
            if (ShellFactory.IsWindows)
            {
                siteDockerFolderPath = "c:\\docker\\";
            }

            foreach (KeyValuePair<string, string> volume in descriptor.Volumes)
            {
                string volumePath = Path.Join(siteDockerFolderPath, descriptor.ContainerName,
                    volume.Value.Replace("/", $"{Path.DirectorySeparatorChar}"));
                volumeOption += $"-v {volumePath}:{volume.Value} ";
            }
        }

        // Single-dash arguments go before the image and double-dash arguments after it as the
        // container command. Unset memory and CPU options are null, which interpolation renders as
        // empty text.
        string dockerRun =
            $"docker run -d {volumeOption} --name {descriptor.ContainerName}{MakeMemoryLimitOption(descriptor)}{MakeCpuLimitOption(descriptor)} --network {descriptor.Network} {MakeEnvOption(descriptor.EnvironmentVariable)} {MakePortOption(descriptor.PortForwarding)} {string.Join(" ", MakeSingleDashArgsOption(descriptor.SingleDashArguments))} {descriptor.Image} {string.Join(" ", MakeDoubleDashArgsOption(descriptor.DoubleDashArguments))}";
        return dockerRun;
    }

    public static string MakeStopCommand(DockerContainerDescriptor descriptor)
    {
        return "docker stop " + descriptor.ContainerName;
    }

    public static string MakeRemoveCommand(DockerContainerDescriptor descriptor)
    {
        return "docker rm " + descriptor.ContainerName + " -f";
    }

    public static string MakeStartCommand(DockerContainerDescriptor descriptor)
    {
        return "docker start " + descriptor.ContainerName;
    }

    public static string MakeEnvOption(Dictionary<string, string> env)
    {
        // Example: {"A":"1"} gives -e "A=1".
        return string.Join(" ", env.Select(v => $"-e \"{v.Key}={v.Value}\""));
    }

    public static List<string> MakeDoubleDashArgsOption(Dictionary<string, string> args)
    {
        return args.Select(arg => $"--{arg.Key}={arg.Value}").ToList();
    }

    public static List<string> MakeSingleDashArgsOption(Dictionary<string, string> args)
    {
        // The "=" is added only when there is a value: {"x":"1"} gives "-x=1", and {"v":""} gives
        // "-v".
        return args.Select(arg => $"-{arg.Key}" + (string.IsNullOrEmpty(arg.Value) ? "" : "=") + arg.Value).ToList();
    }

    public static string MakePortOption(Dictionary<int, int> ports)
    {
        // Key is the host port and value the container port: {8080:80} gives -p "8080:80/tcp".
        return string.Join(" ", ports.Select(v => $"-p \"{v.Key}:{v.Value}/tcp\""));
    }

    public static string? MakeMemoryLimitOption(DockerContainerDescriptor descriptor)
    {
        if(!descriptor.MemoryLimit.HasValue)
        {
            return null;
        }
        
        // Example: 512 gives " -m 512m", with the leading space that separates it from the
        // container name.
        return $" -m {descriptor.MemoryLimit}m";
    }

    public static string? MakeCpuLimitOption(DockerContainerDescriptor descriptor)
    {
        // Forces "." as the decimal separator, so 1.5 renders as --cpus="1.5" even under a culture
        // that uses commas.
        var format = new NumberFormatInfo();
        format.NumberDecimalSeparator = ".";
        

        if (!descriptor.CpuLimit.HasValue)
        {
            return null;
        }

        return " --cpus=\"" + descriptor.CpuLimit.Value.ToString(format) + "\"";
    }


    #endregion

    #region Docker Network

    /// <summary>
    /// The network methods here do not call Initialize; they go straight to the client.
    /// </summary>
    public static async Task<IList<NetworkResponse>> ListNetworksAsync()
    {
        return await DockerClient.Networks.ListNetworksAsync(new NetworksListParameters());
    }

    public static async Task<bool> IsNetworkExist(string networkName)
    {
        var result = await ListNetworksAsync();
        // Exact, case-sensitive name comparison.
        return result.Any(x => x.Name == networkName);
    }

    /// <summary>
    /// Creates a network with the given driver and returns the engine's warning text. Creating a
    /// name that already exists can produce a duplicate, which CleanUselessNetworksAsync later
    /// removes.
    /// </summary>
    public static async Task<string> CreateBridgeNetworkAsync(string name, string driver = "bridge")
    {
        var result = await DockerClient.Networks.CreateNetworkAsync(new NetworksCreateParameters()
        {
            Name = name,
            Driver = driver
        });

        return result.Warning;
    }

    /// <summary>
    /// With deleteAllMatchingNetworks, every network with exactly that name is deleted by ID.
    /// Otherwise networkName is passed to the engine as the identifier, and a failure is printed
    /// and rethrown.
    /// </summary>
    public static async Task DeleteNetworkAsync(string networkName, bool deleteAllMatchingNetworks)
    {
        await Initialize();

        if (deleteAllMatchingNetworks)
        {
            var networkResponses = await ListNetworksAsync();
            foreach (var response in networkResponses.Where(x => x.Name == networkName))
            {
                await DockerClient.Networks.DeleteNetworkAsync(response.ID);
            }
        }
        else
        {
            try
            {
                await DockerClient.Networks.DeleteNetworkAsync(networkName);
            }
            catch (DockerApiException e)
            {
                Console.WriteLine(e);
                throw;
            }
        }
    }

    #endregion

    #region Sync Version

    /// <summary>
    /// Blocking wrapper around CleanSafeAsync.
    /// </summary>
    public static void CleanSafe(DockerContainerDescriptor descriptor)
    {
        Task.Run(async () => await CleanSafeAsync(descriptor)).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Blocking state read, used as the polling predicate by RestartSafeAsync, RunContainerAsync
    /// and ResetSafeAsync.
    /// </summary>
    public static DockerContainerState GetContainerState(DockerContainerDescriptor descriptor)
    {
        return Task.Run(async () => await GetContainerStateAsync(descriptor)).GetAwaiter().GetResult();
    }

    #endregion
}
