using BeldeFen;
using BeldeFen.Model;
using BeldeFen.VerneMq;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoServer;
using NormeVan.Idb;
using PrirerenStd.SystemExt.Utils;
using PrirerenStdDatabase;
using PrirerenStdDatabase.Context;
using PrirerenStdDatabase.Mapping;
using Xunit;

namespace BackEnd.Tests.BeldeFen
{
    /// <summary>
    /// The controller handed to MqttRbacFactory, over the MongoDB stand-in, as the back end's start sets them up.
    /// </summary>
    public class BeldeFenTests
    {
        /// <summary>
        /// One server for the whole class; each test reconfigures the context and clears the rows.
        /// </summary>
        private static readonly MongoStandIn Server = MongoStandIn.Start(0);

        private readonly VerneMqRbacController _controller;
        private readonly IMongoCollection<BsonDocument> _rows;

        public BeldeFenTests()
        {
            Environment.SetEnvironmentVariable(IdbFactory.LocalMongoHostVariable, Server.ConnectionString);
            var scope = IdbFactory.Instance.LocalMongoContext;
            scope.DatabaseName = "BeldeFenTests";
            IdbContextFactory.Implementation = IdbMongoFactory.Implementation;
            IdbMapper.Instance.MapEntity(typeof(VerneMqRbacEntity), VerneMqRbacEntity.DefaultTableName, scope);
            MqttRbacFactory.Instance.SetController(new VerneMqRbacController());
            this._controller = (VerneMqRbacController)MqttRbacFactory.Instance.Controller!;
            // The database is shared between tests, so every test starts from an empty collection.
            this._controller.ClearCredentials();
            // Read straight from the collection the controller writes, to check the stored row
            // itself.
            this._rows = new MongoClient(Server.ConnectionString).GetDatabase("BeldeFenTests").GetCollection<BsonDocument>("vmq_acl_auth");
        }

        private class Recorder : IProgress<ExecutionProgress>
        {
            public List<ExecutionProgress> Reports { get; } = new();

            public void Report(ExecutionProgress value) => this.Reports.Add(value);
        }

        [Fact]
        public void CredentialIsStoredAsTheBrokersRowWithABcryptHash()
        {
            this._controller.AddCredential(Rules("gw-1", "secret"));
            var row = this._rows.Find(new BsonDocument("client_id", "gw-1")).Single();
            Assert.Equal(("", "gw-1"), (row["mountpoint"].AsString, row["username"].AsString));
            Assert.StartsWith("$2a$", row["passhash"].AsString);
            Assert.True(BCrypt.Net.BCrypt.Verify("secret", row["passhash"].AsString));
            Assert.False(BCrypt.Net.BCrypt.Verify("other", row["passhash"].AsString));
            Assert.Equal(new BsonArray { new BsonDocument("pattern", "devices/gw-1/#") }, row["publish_acl"]);
            Assert.Equal(new BsonArray { new BsonDocument("pattern", "commands/gw-1/#") }, row["subscribe_acl"]);
            var error = Assert.Throws<Exception>(() => this._controller.AddCredential(Rules("gw-1", "again")));
            Assert.Equal("Credential already exist for client gw-1", error.Message);
            Assert.Equal(1, this._rows.CountDocuments(FilterDefinition<BsonDocument>.Empty));
        }

        [Fact]
        public void BatchIsInsertedInThreeStepsAndRefusedWholeOnAConflict()
        {
            var progress = new Recorder();
            this._controller.AddCredentials(Enumerable.Range(1, 250).Select(i => Rules($"d-{i}", $"p-{i}")), progress);
            // 250 credentials in batches of 100 give 100, 100 and 50, so three steps.
            Assert.Equal(new[] { "Insertions will be done in 3 steps", "Insert 100 credentials", "Insert 100 credentials", "Insert 50 credentials" },
                progress.Reports.Select(report => report.Message));
            // Percents truncate: two steps of three give 66, not 67.
            Assert.Equal(new[] { 0, 33, 66, 100 }, progress.Reports.Select(report => report.Percent));
            Assert.Equal(250, this._rows.CountDocuments(FilterDefinition<BsonDocument>.Empty));
            Assert.True(BCrypt.Net.BCrypt.Verify("p-250", this._rows.Find(new BsonDocument("client_id", "d-250")).Single()["passhash"].AsString));

            // One conflicting client refuses the whole batch: d-251 is not stored and the count
            // stays 250.
            var error = Assert.Throws<Exception>(() => this._controller.AddCredentials(new[] { Rules("d-251", "x"), Rules("d-7", "x") }));
            Assert.Equal("Credential already exist for clients d-7", error.Message);
            Assert.False(this._controller.HasCredential("d-251"));
            Assert.Equal(250, this._rows.CountDocuments(FilterDefinition<BsonDocument>.Empty));
        }

        [Fact]
        public void CancelledBatchWritesNothingMore()
        {
            var progress = new Recorder();
            // Already cancelled: only the announcement is reported and nothing is inserted.
            this._controller.AddCredentials(new[] { Rules("d-1", "p") }, progress, new CancellationToken(true));
            Assert.Equal("Insertions will be done in 1 steps", Assert.Single(progress.Reports).Message);
            Assert.Equal(0, this._rows.CountDocuments(FilterDefinition<BsonDocument>.Empty));
        }

        [Fact]
        public void RulesAreUpdatedAndCredentialsRemovedOrCleared()
        {
            this._controller.AddCredential(Rules("gw-1", "secret"));
            this._controller.AddCredential(Rules("gw-2", "secret"));
            string hash = this._rows.Find(new BsonDocument("client_id", "gw-1")).Single()["passhash"].AsString;
            Assert.True(this._controller.HasCredential("gw-1"));
            Assert.False(this._controller.HasCredential(new MqttCredentialRules { Client = "nobody" }));

            // WildCard for subscribe is stored as "#", and the password hash is left as it was.
            this._controller.UpdateRules("gw-1", new List<TopicPattern> { new() { Pattern = "devices/+/state" } }, TopicPattern.WildCard);
            var row = this._rows.Find(new BsonDocument("client_id", "gw-1")).Single();
            Assert.Equal(new BsonArray { new BsonDocument("pattern", "devices/+/state") }, row["publish_acl"]);
            Assert.Equal(new BsonArray { new BsonDocument("pattern", "#") }, row["subscribe_acl"]);
            Assert.Equal(hash, row["passhash"].AsString);

            this._controller.RemoveCredential("gw-1");
            Assert.False(this._controller.HasCredential("gw-1"));
            Assert.True(this._controller.HasCredential("gw-2"));
            this._controller.ClearCredentials();
            Assert.Equal(0, this._rows.CountDocuments(FilterDefinition<BsonDocument>.Empty));
        }

        private static MqttCredentialRules Rules(string client, string password) => new()
        {
            Client = client,
            Password = password,
            PublishTopics = new List<TopicPattern> { new() { Pattern = $"devices/{client}/#" } },
            SubscribeTopics = new List<TopicPattern> { new() { Pattern = $"commands/{client}/#" } },
        };
    }
}
