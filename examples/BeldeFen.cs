/*
 * Drives VerneMqRbacController, the controller MqttRbacFactory holds, against MongoDB and checks
 * its work by reading the rows directly with the MongoDB driver. A MongoDB server is started here
 * only when the host variable is unset. The variable is then set so IdbFactory's local context
 * finds it. The Idb implementation and entity mapping are set up before the controller is used.
 */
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

namespace Examples
{
    /// <summary>
    /// 006: broker credentials and topic rights stored as rows of the collection the broker reads, through Idb on
    /// MongoDB: added one by one and by batches, checked, their rules changed, removed, cleared. It uses the MongoDB
    /// that PRIREREN_MONGO_HOST names, else starts the MongoDB stand-in here.
    /// </summary>
    public static class BeldeFenExample
    {
        /// <summary>
        /// Prints each progress report of the batch insert.
        /// </summary>
        private class ConsoleProgress : IProgress<ExecutionProgress>
        {
            public void Report(ExecutionProgress value) => Console.WriteLine($"  progress: {value.Percent}% {value.Message}");
        }

        public static Task Run(string[] args)
        {
            // A null server is allowed by using, so only a server started here is disposed at the
            // end of Run.
            using var server = Environment.GetEnvironmentVariable(IdbFactory.LocalMongoHostVariable) == null ? MongoStandIn.Start(0) : null;
            if (server != null)
                Environment.SetEnvironmentVariable(IdbFactory.LocalMongoHostVariable, server.ConnectionString);
            var scope = IdbFactory.Instance.LocalMongoContext;
            scope.DatabaseName = "BeldeFenExample";
            // The Mongo implementation and the entity's table mapping are set before the
            // controller touches the database.
            IdbContextFactory.Implementation = IdbMongoFactory.Implementation;
            IdbMapper.Instance.MapEntity(typeof(VerneMqRbacEntity), VerneMqRbacEntity.DefaultTableName, scope);
            MqttRbacFactory.Instance.SetController(new VerneMqRbacController());
            var controller = (VerneMqRbacController)MqttRbacFactory.Instance.Controller!;
            var rows = new MongoClient(scope.DatabaseHost).GetDatabase(scope.DatabaseName).GetCollection<BsonDocument>(VerneMqRbacEntity.DefaultTableName);
            // Clearing first lets a run over an existing database start from no rows.
            controller.ClearCredentials();

            controller.AddCredential(Rules("gateway-1", "gateway-secret"));
            try
            {
                // A second credential for a client id that is already stored is refused with an
                // exception.
                controller.AddCredential(Rules("gateway-1", "other"));
            }
            catch (Exception e)
            {
                Console.WriteLine("Second gateway-1 refused: " + e.Message);
            }

            Console.WriteLine("Adding 250 devices:");
            // Range(1, 250) makes device-1 to device-250, each with its own secret and topics.
            controller.AddCredentials(Enumerable.Range(1, 250).Select(i => Rules($"device-{i}", $"secret-{i}")), new ConsoleProgress());
            try
            {
                controller.AddCredentials(new[] { Rules("device-251", "x"), Rules("device-7", "x") });
            }
            catch (Exception e)
            {
                // The row count and device-251's presence show what a refused batch left in the
                // collection.
                Console.WriteLine($"Batch with device-7 again refused ({e.Message}): {rows.CountDocuments(FilterDefinition<BsonDocument>.Empty)} rows, device-251 stored: {controller.HasCredential("device-251")}");
            }

            Console.WriteLine($"device-17 has a login: {controller.HasCredential("device-17")}, nobody has one: {controller.HasCredential("nobody")}");
            // Single throws unless exactly one row has this client_id.
            var row = rows.Find(new BsonDocument("client_id", "gateway-1")).Single();
            Console.WriteLine("Row of gateway-1: " + row);
            // The password is stored only as a BCrypt hash in passhash, which Verify checks
            // against a plain password.
            Console.WriteLine($"gateway-secret verifies against passhash: {BCrypt.Net.BCrypt.Verify("gateway-secret", row["passhash"].AsString)}, a wrong one: {BCrypt.Net.BCrypt.Verify("other", row["passhash"].AsString)}");
            // New publish patterns plus TopicPattern.WildCard for subscribe; the output then
            // compares passhash with the row read before.
            controller.UpdateRules("gateway-1", new List<TopicPattern> { new() { Pattern = "devices/+/state" } }, TopicPattern.WildCard);
            var updated = rows.Find(new BsonDocument("client_id", "gateway-1")).Single();
            Console.WriteLine($"Rules updated: publish_acl {updated["publish_acl"]}, subscribe_acl {updated["subscribe_acl"]}, passhash kept: {updated["passhash"] == row["passhash"]}");
            controller.RemoveCredential("device-1");
            Console.WriteLine($"device-1 removed: has a login {controller.HasCredential("device-1")}, {rows.CountDocuments(FilterDefinition<BsonDocument>.Empty)} rows");
            controller.ClearCredentials();
            Console.WriteLine($"Cleared: {rows.CountDocuments(FilterDefinition<BsonDocument>.Empty)} rows");
            return Task.CompletedTask;
        }

        /// <summary>
        /// Each client may publish under devices/{client}/ and subscribe under commands/{client}/,
        /// e.g. devices/gateway-1/#.
        /// </summary>
        private static MqttCredentialRules Rules(string client, string password) => new()
        {
            Client = client,
            Password = password,
            PublishTopics = new List<TopicPattern> { new() { Pattern = $"devices/{client}/#" } },
            SubscribeTopics = new List<TopicPattern> { new() { Pattern = $"commands/{client}/#" } },
        };
    }
}
