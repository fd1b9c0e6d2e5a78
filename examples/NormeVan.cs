using MongoServer;
using NormeVan.Idb;
using NormeVan.Service.Files;
using PrirerenStdDatabase;
using PrirerenStdDatabase.Attributes;
using PrirerenStdDatabase.Context;
using PrirerenStdDatabase.Entity;
using PrirerenStdDatabase.Mapping;
using PrirerenStdDatabase.Service.Files;

namespace Examples
{
    /// <summary>
    /// 004: entities stored, found, updated and removed through Idb on MongoDB; a file attached to one; repeatable
    /// and fresh ids. It uses the MongoDB that PRIREREN_MONGO_HOST names, else starts the MongoDB stand-in here.
    /// </summary>
    public static class NormeVanExample
    {
        /// <summary>
        /// Each property is stored under the short field name its IdbProperty attribute gives.
        /// </summary>
        public class Sensor : IdbEntity
        {
            [IdbProperty("nm")] public string Name { get; set; }
            [IdbProperty("rd")] public int Readings { get; set; }
            [IdbProperty("pm")] public Dictionary<string, long?> PerMonth { get; set; } = new();
            [IdbProperty("doc")] public FileMetadata? Document { get; set; }
        }

        public static async Task Run(string[] args)
        {
            using var server = Environment.GetEnvironmentVariable(IdbFactory.LocalMongoHostVariable) == null ? MongoStandIn.Start(0) : null;
            if (server != null)
                Environment.SetEnvironmentVariable(IdbFactory.LocalMongoHostVariable, server.ConnectionString);
            var scope = IdbFactory.Instance.LocalMongoContext;
            scope.DatabaseName = "NormeVanExample";
            Console.WriteLine($"MongoDB at {scope.DatabaseHost}" + (server != null ? " (stand-in started here)" : string.Empty));

            // Set before MakeContext below, which is called on this implementation.
            IdbContextFactory.Implementation = IdbMongoFactory.UnitTestImplementation;
            IdbMapper.Instance.MapEntity(typeof(Sensor), "Sensors", scope);
            using var context = IdbContextFactory.Implementation.MakeContext();
            // Dropping first removes entities of earlier runs, so the queries below see only the
            // three inserted here.
            context.DropDatabase(scope);

            context.InsertAll(new[] { new Sensor { Name = "north", Readings = 3 }, new Sensor { Name = "south", Readings = 8 } });
            context.Insert(new Sensor { Name = "west", Readings = 5 });
            Console.WriteLine("Stored: " + string.Join(", ", context.QueryCollection<Sensor>().ToList().Select(v => $"{v.Id} {v.Name}")));
            // With readings 3, 8 and 5, the filter keeps south and west.
            var busy = context.QueryCollection<Sensor>().Where(v => v.Readings >= 5).ToList();
            Console.WriteLine("Found with 5 readings or more: " + string.Join(", ", busy.Select(v => v.Name)));

            var south = busy.First(v => v.Name == "south");
            // Updates go by property name: first one value, then a dictionary of property names to
            // new values.
            context.Update(south, nameof(Sensor.Name), "south-east");
            context.Update(south, new Dictionary<string, object> { [nameof(Sensor.PerMonth)] = new Dictionary<string, long?> { ["2025-01"] = 42 } });
            // Adds 2 to Readings of the entity the filter matches, so south goes from 8 to 10.
            context.IncrementOne<Sensor>(v => v.Id == south.Id, new() { [nameof(Sensor.Readings)] = 2 });
            // Reloaded by Id so the printed values are what the database holds after the three
            // updates.
            south = context.FilterCollection<Sensor>(nameof(IdbEntity.Id), south.Id).Single();
            Console.WriteLine($"Updated: {south.Name}, 2025-01: {south.PerMonth["2025-01"]}, readings {south.Readings}");
            // The same filter runs twice; on the second call north is already gone.
            Console.WriteLine($"Removed north: {context.RemoveOne<Sensor>(v => v.Name == "north")}, again: {context.RemoveOne<Sensor>(v => v.Name == "north")}");
            try
            {
                // south still carries the Id of a stored document, so inserting it again hits the
                // duplicate key check.
                context.Insert(south);
            }
            catch (IdbException.DuplicateKeyException ex)
            {
                Console.WriteLine("Second insert refused: " + ex.Message);
            }

            var files = new FileService();
            // PushTarget hands out a token for the target and PopTarget returns it once; the line
            // after shows a second pop gives null.
            string token = files.PushTarget(new EntityFileTarget(south, nameof(Sensor.Document)) { OriginalFileName = "calibration.bin" })!;
            var target = (EntityFileTarget)files.PopTarget(token)!;
            Console.WriteLine($"Token {token} popped, second pop gives nothing: {files.PopTarget(token) == null}");
            // 300,000 bytes from a Random seeded with 1, so the content is the same on every run.
            var bytes = new byte[300_000];
            new Random(1).NextBytes(bytes);
            // The size is set on the target before Set writes the stream.
            target.Size = bytes.Length;
            await files.Set(target, new MemoryStream(bytes));
            // A new target over the reloaded entity, so CurrentMetadata is what Set left on the
            // stored entity.
            var stored = new EntityFileTarget(context.FilterCollection<Sensor>(nameof(IdbEntity.Id), south.Id).Single(), nameof(Sensor.Document));
            var metadata = stored.CurrentMetadata!;
            Console.WriteLine($"File stored: {metadata.Name}.{metadata.Extension}, {metadata.Size} bytes, id {metadata.FileId}, md5 {metadata.Md5}");
            // The second read asks with a size of 10 instead of the stored 300,000 and expects
            // null.
            Console.WriteLine($"Read back equal: {(await files.Get(stored))!.SequenceEqual(bytes)}, read with a wrong size refused: {await files.Get(stored.StorageBucket, metadata.FileId, 10) == null}");
            Console.WriteLine($"Deleted: {await files.DeleteAsync(stored)}, second delete: {await files.DeleteAsync(stored)}");

            var repeatable = new UnitTestIdbGeneratorMongoDb();
            repeatable.Clear();
            UnitTestIdbGeneratorMongoDb.ClassIndexes[typeof(Sensor)] = 2;
            Console.WriteLine($"Repeatable ids: {repeatable.MakeId(2, 5)}, then {repeatable.GenerateNewId(typeof(Sensor))}");
            // Two calls on the plain generator print two ids.
            var fresh = new IdbGeneratorMongoDb();
            Console.WriteLine($"Fresh ids: {fresh.GenerateNewId()}, {fresh.GenerateNewId()}");
        }
    }
}
