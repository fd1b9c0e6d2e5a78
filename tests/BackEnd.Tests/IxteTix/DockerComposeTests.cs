using DockerEngine;
using IxteTix.Docker;
using LibGit2Sharp;
using PrirerenStd.Docker;
using Xunit;

namespace BackEnd.Tests.IxteTix
{
    /// <summary>
    /// A compose stack through DockerController, on the engine stand-in and the docker-compose stand-in that .ci/run
    /// puts on the login shell's PATH; a shell command run in a folder.
    /// </summary>
    public class DockerComposeTests
    {
        [Fact]
        public async Task AStackClonedFromARepositoryEndingInDotGitRunsAndStops()
        {
            using var engine = DockerEngineStandIn.Start();
            // The repository folder name ends in ".git", the case this test covers.
            string root = Directory.CreateTempSubdirectory().FullName, repositoryPath = Path.Combine(root, "stack.git");
            using (var repository = new Repository(Repository.Init(repositoryPath)))
            {
                // Two services, so two containers are expected; the file is committed so that it
                // can be cloned.
                File.WriteAllText(Path.Combine(repositoryPath, "docker-compose.yml"), "services:\n  web:\n    image: nginx:1.25\n  db:\n    image: postgres:16\n");
                Commands.Stage(repository, "*");
                var author = new Signature("tests", "tests@localhost", DateTimeOffset.Now);
                repository.Commit("stack", author, author);
            }
            // The prefix "deploy_" gives the container names asserted below, "/deploy_db_1" and
            // "/deploy_web_1".
            var descriptor = new DockerComposeDescriptor { DockerComposeFileName = "docker-compose.yml", RepositoryKind = RepositoryKind.Gitlab, DockerComposeRepositoryUrl = repositoryPath, ContainerPrefixName = "deploy_" };
            string current = Directory.GetCurrentDirectory();
            // The stack is deployed into an empty Deploy folder set as the current directory; the
            // finally block restores it so later tests are not affected.
            Directory.SetCurrentDirectory(Directory.CreateDirectory(Path.Combine(root, "Deploy")).FullName);
            try
            {
                Assert.True(await DockerController.SafeRunDockerComposeAsync(descriptor));
                // No ".git" folder is left in the deploy folder once the stack runs.
                Assert.False(Directory.Exists(".git"));
                Assert.Equal(new[] { "/deploy_db_1", "/deploy_web_1" }, (await DockerController.GetDockerComposeStateAsync(descriptor))!.Keys.Order());
                Assert.True(await DockerController.StopDockerComposeAsync(descriptor));
                // After the stop the state dictionary is empty.
                Assert.Empty((await DockerController.GetDockerComposeStateAsync(descriptor))!);
            }
            finally
            {
                Directory.SetCurrentDirectory(current);
            }
        }

        [Fact]
        public async Task AShellCommandFillingItsErrorOutputBeforeItsOutputEnds()
        {
            // 200000 bytes go to the error output before "done" goes to standard output; the
            // 10-second limit makes a hang fail the test, and only "done" is expected back.
            string output = await Task.Run(() => DockerController.ExecuteShellCommandInFolder(Path.GetTempPath(), "head -c 200000 /dev/zero >&2; echo done")).WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal("done", output.Trim());
        }
    }
}
