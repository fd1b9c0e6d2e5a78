using DockerEngine;
using IxteTix.Configuration;
using IxteTix.Docker;
using LibGit2Sharp;
using PrirerenStd.Configuration;
using PrirerenStd.Docker;
using PrirerenStd.Security.Transaction.Configuration;

namespace Examples
{
    /// <summary>
    /// 012: a configuration kept across runs. Argument: the storage mode (File, CipherFile or EnvironmentVariable).
    /// Each run prints the stored configuration, then stores it again with ExpirationTime one higher.
    /// With "compose", runs a compose stack through DockerController on the engine stand-in instead.
    /// </summary>
    public static class IxteTixExample
    {
        public static Task Run(string[] args)
        {
            if (args.FirstOrDefault() == "compose")
                return RunCompose();
            var mode = Enum.Parse<StorageMode>(args.Length > 0 ? args[0] : nameof(StorageMode.File));
            var handler = new ConfigurationProviderDesktop(mode);
            ConfigurationProvider.Instance.Initialize(handler, handler.GetConfigurationPath());

            var configuration = ConfigurationProvider.Instance.GetConfiguration<TransactionConfiguration>();
            Console.WriteLine($"{mode} at {handler.GetConfigurationPath()}: ExpirationTime={configuration.ExpirationTime}, FutureTime={configuration.FutureTime}");
            configuration.ExpirationTime++;
            ConfigurationProvider.Instance.SaveConfiguration<TransactionConfiguration>();
            Console.WriteLine($"Saved ExpirationTime={configuration.ExpirationTime}");
            return Task.CompletedTask;
        }

        /// <summary>
        /// A two-service stack run from a folder (Local), then from a git repository whose path ends
        /// in ".git" (Gitlab), on the engine stand-in started on the socket DockerController uses,
        /// with the docker-compose stand-in of stubs/DockerEngine on the login shell's PATH.
        /// </summary>
        private static async Task RunCompose()
        {
            using var engine = DockerEngineStandIn.Start();
            var root = Directory.CreateTempSubdirectory("compose-example-").FullName;
            const string stack = "services:\n  web:\n    image: nginx:1.25\n  db:\n    image: postgres:16\n";
            try
            {
                // Local: the compose file is in the current folder, which names the project ("shop").
                Directory.SetCurrentDirectory(Directory.CreateDirectory(Path.Combine(root, "Shop")).FullName);
                File.WriteAllText("docker-compose.yml", stack);
                await RunStack(new DockerComposeDescriptor { DockerComposeFileName = "docker-compose.yml", RepositoryKind = RepositoryKind.Local, ContainerPrefixName = "shop_" });

                // Gitlab: the stack is cloned from a repository into the current folder ("deploy").
                var repositoryPath = Path.Combine(root, "stack.git");
                using (var repository = new Repository(Repository.Init(repositoryPath)))
                {
                    File.WriteAllText(Path.Combine(repositoryPath, "docker-compose.yml"), stack);
                    Commands.Stage(repository, "*");
                    var author = new Signature("examples", "examples@localhost", DateTimeOffset.Now);
                    repository.Commit("Compose stack", author, author);
                }
                Directory.SetCurrentDirectory(Directory.CreateDirectory(Path.Combine(root, "Deploy")).FullName);
                await RunStack(new DockerComposeDescriptor { DockerComposeFileName = "docker-compose.yml", RepositoryKind = RepositoryKind.Gitlab, DockerComposeRepositoryUrl = repositoryPath, ContainerPrefixName = "deploy_" });

                try
                {
                    await DockerController.GetDockerComposeStateAsync(new DockerComposeDescriptor { DockerComposeFileName = "docker-compose.yml" });
                }
                catch (Exception e)
                {
                    Console.WriteLine($"A descriptor with no ContainerPrefixName: {e.Message}");
                }
            }
            finally
            {
                Directory.SetCurrentDirectory(Path.GetTempPath());
                Directory.Delete(root, recursive: true);
            }
        }

        private static async Task RunStack(DockerComposeDescriptor descriptor)
        {
            Console.WriteLine($"{descriptor.RepositoryKind} stack in {Directory.GetCurrentDirectory()}: started {await DockerController.SafeRunDockerComposeAsync(descriptor)}");
            var states = await DockerController.GetDockerComposeStateAsync(descriptor);
            Console.WriteLine("  states: " + string.Join(", ", states!.Select(s => $"{s.Key}={s.Value}")));
            Console.WriteLine($"  running (2 containers): {await DockerController.IsDockerComposeRunningAsync(descriptor, 2)}");
            await DockerController.StopDockerComposeAsync(descriptor);
            Console.WriteLine($"  stopped, containers left: {(await DockerController.GetDockerComposeStateAsync(descriptor))!.Count}");
        }
    }
}
