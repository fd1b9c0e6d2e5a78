using DockerEngine;
using FuotaPlatformEngine.Features;
using FuotaPlatformEngine.Init;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoServer;
using PrirerenStd.Service.Applications;
using PrirerenStdDatabase;
using PrirerenStdDatabase.Context;
using PrirerenStdDatabase.Init;
using PrirerenStdDatabase.Service.Rbac.Models;
using Xunit;

namespace BackEnd.Tests.FuotaPlatformEngine
{
    /// <summary>
    /// The back end started through the framework's initializer, with the MongoDB stand-in in-process as the local
    /// database and the Docker engine stand-in on the socket DockerController uses.
    /// </summary>
    public class BackEndStartTests
    {
        private static readonly MongoStandIn Server = MongoStandIn.Start(0);

        private static readonly MongoStandIn Remote = MongoStandIn.Start(0);

        private static DockerEngineStandIn Start(string folder, string mongoState)
        {
            Environment.SetEnvironmentVariable(IdbFactory.LocalMongoHostVariable, Server.ConnectionString);
            var engine = DockerEngineStandIn.Start();
            engine.AddContainer("mongodb", "mongo:7.0", mongoState);
            try
            {
                Initializer.Initialize(new FuotaInitializeParameter(), folder);
            }
            finally
            {
                engine.Stop();
            }

            using var context = IdbContextFactory.Implementation.MakeContext();
            var role = Assert.Single(context.QueryCollection<Role>().ToList());
            Assert.Equal(("Admin Fuota", "Fuota", FuotaApplicationFactory.FuotaCredentialScopeId), (role.Name, role.GroupName, role.CredentialScopeId));
            Assert.Equal(FuotaPlatformFeature.Values, role.Features);
            var users = context.QueryCollection<User>().ToList();
            Assert.Equal(new[] { "superadmin1@fuota.example", "superadmin2@fuota.example", "superadmin3@fuota.example" }, users.Select(u => u.Email).Order());
            Assert.All(users, u => Assert.True(u.IsSuperAdmin && u.CredentialScopeId == FuotaApplicationFactory.FuotaCredentialScopeId));
            var application = Assert.IsType<ApplicationAuthenticated>(ApplicationContext.Instance.GetApplication(FuotaApplicationFactory.FuotaPlatformAppId));
            Assert.Equal((AccessMode.Private, FuotaApplicationFactory.FuotaCredentialScopeId), (application.AccessMode, application.CredentialScope.Id));
            return engine;
        }

        [Theory]
        [InlineData("exited")]
        [InlineData("running")]
        public void StartWritesDefaultConfigurationsAndKeepsTheMongoContainerRunning(string mongoState)
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            var engine = Start(folder, mongoState);

            Assert.Equal("running", engine.GetState("mongodb"));
            Assert.Equal(mongoState == "exited", engine.Requests.Any(r => r.StartsWith("DELETE /containers/")));
            Assert.Equal($"{{\"DatabaseHost\":\"{Server.ConnectionString}\",\"DatabaseName\":\"Fuota\"}}", File.ReadAllText(Path.Combine(folder, "FuotaConfiguration.json")).Trim('\uFEFF'));
            Assert.Equal("{\"IngeliUrl\":\"https://localhost:7081\",\"IngeliEmail\":\"auto@fuota.example\"}", File.ReadAllText(Path.Combine(folder, "FuotaPlatformAppEndpointsConfiguration.json")).Trim('\uFEFF'));
            var endpoint = ApplicationContext.Instance.GetApplicationEndpoint(FuotaApplicationFactory.FuotaPlatformAppIngeliEndpointId)!;
            Assert.Equal(("https://localhost:7081", "auto@fuota.example", "Ingeli"), (endpoint.Url, endpoint.Email, endpoint.Theme));
        }

        [Fact]
        public void StartWithARemoteDatabaseLeavesDockerAloneAndUsesTheConfiguredEndpoint()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(folder, "FuotaConfiguration.json"), $"{{\"DatabaseHost\":\"{Remote.ConnectionString}\",\"DatabaseName\":\"FuotaRemote\"}}");
            File.WriteAllText(Path.Combine(folder, "FuotaPlatformAppEndpointsConfiguration.json"), "{\"IngeliUrl\":\"https://fuota.example\",\"IngeliEmail\":\"ops@fuota.example\"}");

            var engine = Start(folder, "exited");

            Assert.Equal("exited", engine.GetState("mongodb"));
            Assert.Empty(engine.Requests);
            var endpoint = ApplicationContext.Instance.GetApplicationEndpoint(FuotaApplicationFactory.FuotaPlatformAppIngeliEndpointId)!;
            Assert.Equal(("https://fuota.example", "ops@fuota.example"), (endpoint.Url, endpoint.Email));
            var roles = new MongoClient(Remote.ConnectionString).GetDatabase("FuotaRemote").GetCollection<BsonDocument>(nameof(Role)).Find(new BsonDocument()).ToList();
            Assert.Equal("Admin Fuota", Assert.Single(roles)["n"].AsString);
        }
    }
}
