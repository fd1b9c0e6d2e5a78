/*
 * Checks the Mongo-backed IIdbContext on the Gadget model, each test starting from a database
 * freshly dropped by NormeVanStore.Context. NormeVanStore.Raw reads documents past the mapping to
 * show their stored form, while the context queries, updates, increments and removes them. Further
 * tests cover serialization of special types, subtypes in the root collection, link resolution,
 * distinct values and indexes, id validation and repeatable ids.
 */
using System.Drawing;
using System.Globalization;
using MongoDB.Bson;
using MongoDB.Driver;
using NormeVan.Idb;
using PrirerenStdDatabase.Context;
using PrirerenStdDatabase.Entity;
using Xunit;

namespace BackEnd.Tests.NormeVan
{
    public class IdbTests
    {
        [Fact]
        public void EntitiesAreStoredFoundUpdatedAndRemoved()
        {
            using var context = NormeVanStore.Context();
            context.InsertAll(new[] { new Gadget { Name = "a", Count = 1 }, new Gadget { Name = "b", Count = 2 } });
            context.Insert(new Gadget { Name = "c", Count = 3 });
            // Raw bypasses the mapping: Count sits under "c" as an Int32, and the string Id is
            // stored as an ObjectId _id.
            var stored = NormeVanStore.Raw("Gadgets", "b");
            Assert.Equal(2, stored["c"].AsInt32);
            Assert.Equal(BsonType.ObjectId, stored["_id"].BsonType);

            var b = context.QueryCollection<Gadget>().First(v => v.Name == "b");
            Assert.Equal(2, context.QueryCollection<Gadget>().Count(v => v.Count >= 2));
            context.Update(b, nameof(Gadget.Name), "b2");
            context.Update(b, new Dictionary<string, object> { [nameof(Gadget.Months)] = new Dictionary<string, long?> { ["2025-01"] = 7, ["2025-02"] = null } });
            // IncrementOne adds 5 to Count, turning 2 into 7, and sets Level in the same update.
            context.IncrementOne<Gadget>(v => v.Id == b.Id, new() { [nameof(Gadget.Count)] = 5 }, new() { [nameof(Gadget.Level)] = GadgetLevel.High });
            var updated = context.FilterCollection<Gadget>(nameof(IdbEntity.Id), b.Id).Single();
            Assert.Equal(("b2", 7L, 7, GadgetLevel.High), (updated.Name, updated.Months["2025-01"]!.Value, updated.Count, updated.Level));
            // A null dictionary value is stored and read back as null, and its key is kept.
            Assert.Null(updated.Months["2025-02"]);

            Assert.True(context.RemoveOne<Gadget>(v => v.Name == "a"));
            Assert.False(context.RemoveOne<Gadget>(v => v.Name == "a"));
            Assert.Equal(new[] { "b2", "c" }, context.QueryCollection<Gadget>().Select(v => v.Name).ToList().Order());
            // Inserting an entity whose Id is already stored throws, and the exception carries
            // that same instance.
            var refused = Assert.Throws<IdbException.DuplicateKeyException>(() => context.Insert(updated));
            Assert.Same(updated, refused.Entity);
        }

        [Fact]
        public void SpecialTypesAreStoredInTheirFormsAndReadBack()
        {
            using var context = NormeVanStore.Context();
            context.Insert(new Gadget
            {
                Name = "s", Level = GadgetLevel.High, Color = Color.FromArgb(255, 255, 0, 0), Price = 1.25m,
                At = new DateTime(2025, 1, 2, 10, 0, 0), Keys = new() { [1.5] = 2.25 }, Feature = GadgetFeature.Second, Part = new(),
            });

            var stored = NormeVanStore.Raw("Gadgets", "s");
            // The enum is stored as its number in a string, the Color as a #AARRGGBB hex string
            // and the decimal as a double.
            Assert.Equal("1", stored["lv"].AsString);
            Assert.Equal("#FFFF0000", stored["col"].AsString);
            Assert.Equal(1.25, stored["pr"].AsDouble);
            // A DateTime of unspecified kind keeps its clock time and is stored as UTC.
            Assert.Equal(new DateTime(2025, 1, 2, 10, 0, 0, DateTimeKind.Utc), stored["at"].ToUniversalTime());
            // Dictionary keys and values of type double are stored as strings.
            Assert.Equal("2.25", stored["k"]["1.5"].AsString);
            // An ExtendedEnum becomes a subdocument with its type name under _t and its value
            // under v; the null End is left out.
            Assert.Equal(new BsonDocument { ["_t"] = "GadgetFeature", ["v"] = 2 }, stored["fe"]);
            Assert.False(stored.Contains("end"));

            var culture = CultureInfo.CurrentCulture;
            // Under de-DE, where the decimal separator is a comma, reading must still parse "1.5"
            // and "2.25"; finally restores the culture for other tests.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            Gadget read;
            try
            {
                read = context.QueryCollection<Gadget>().Single(v => v.Name == "s");
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }

            Assert.Equal((Color.FromArgb(255, 255, 0, 0).ToArgb(), 1.25m, 2.25, DateTimeKind.Utc), (read.Color.ToArgb(), read.Price, read.Keys[1.5], read.At.Kind));
            // Reading returns the existing static instance, not a new object.
            Assert.Same(GadgetFeature.Second, read.Feature);
            Assert.True(read.Part!.Keys == null && read.Part.Feature == null);
        }

        [Fact]
        public void SubtypesAreQueriedThroughTheirRootCollection()
        {
            using var context = NormeVanStore.Context();
            context.InsertAll(new Gadget[] { new Gadget { Name = "plain" }, new BigGadget { Name = "big", Extra = "x" } });

            // The subtype lands in the root Gadgets collection marked with _t, so
            // QueryCollection<Gadget> counts both documents.
            Assert.Equal("BigGadget", NormeVanStore.Raw("Gadgets", "big")["_t"].AsString);
            Assert.Equal("x", Assert.Single(context.QueryCollection<BigGadget>().ToList()).Extra);
            Assert.Equal("big", Assert.Single(context.FilterSubtypes<Gadget>(typeof(BigGadget)).ToList()).Name);
            Assert.Equal(2, context.QueryCollection<Gadget>().Count());
        }

        [Fact]
        public void LinksAreResolvedFromForeignKeys()
        {
            using var context = NormeVanStore.Context();
            var owner = new GadgetOwner { Name = "owner" };
            context.Insert(owner);
            context.InsertAll(new[] { new Gadget { Name = "g1", OwnerId = owner.Id }, new Gadget { Name = "g2", OwnerId = owner.Id }, new Gadget { Name = "free" } });
            Assert.Equal(BsonType.ObjectId, NormeVanStore.Raw("Gadgets", "g1")["own"].BsonType);

            var gadgets = context.QueryCollection<Gadget>().ToList();
            context.ResolveLink(gadgets, new[] { nameof(Gadget.Owner) });
            // Ordering by name puts "free" first; it has no OwnerId, so its link stays null.
            Assert.Equal(new[] { null, "owner", "owner" }, gadgets.OrderBy(v => v.Name).Select(v => v.Owner.Value?.Name));
            var owners = context.QueryCollection<GadgetOwner>().ToList();
            context.ResolveLink(owners, new[] { nameof(GadgetOwner.Gadgets) });
            Assert.Equal(new[] { "g1", "g2" }, owners.Single().Gadgets.Values.Select(v => v.Name).Order());
        }

        [Fact]
        public void DistinctValuesIndexesAndErrors()
        {
            using var context = NormeVanStore.Context();
            context.InsertAll(new[] { new Gadget { Name = "a" }, new Gadget { Name = "a" }, new Gadget { Name = "b" } });
            Assert.Equal(new[] { "a", "b" }, context.GetDistinctValues<Gadget, string>(nameof(Gadget.Name)).Order());
            Assert.ThrowsAny<Exception>(() => context.GetDistinctValues<Gadget, int?>(nameof(Gadget.Count)));
            // Updating a property name that the entity does not map throws.
            Assert.ThrowsAny<Exception>(() => context.Update(new Gadget { Id = "5a53665b000000caca000001" }, "Missing", 1));

            context.DropCollection<Gadget>();
            Assert.Equal(0, context.QueryCollection<Gadget>().Count());
            // After DropCollection the collection is empty, and it still lists the "nm_Inc" index
            // built from Name's IndexType.Inc.
            var indexes = ((IdbContextMongoDb)context).GetCollection<Gadget>().Indexes.List().ToList().Select(v => v["name"].AsString);
            Assert.Contains("nm_Inc", indexes);
        }

        [Theory]
        [InlineData("5a53665b000002caca000005", true)]
        [InlineData("", false)]
        [InlineData("5a53665b00000zcaca000005", false)]
        public void IdsAreValidatedAsHexadecimal(string id, bool valid)
        {
            using var context = NormeVanStore.Context();
            // A 24-character hexadecimal string is valid; a string with a non-hex character is
            // not.
            Assert.Equal(valid, context.IsValidId(id));
        }

        [Fact]
        public void RepeatableAndFreshIdsAreGenerated()
        {
            using var context = NormeVanStore.Context();
            var repeatable = new UnitTestIdbGeneratorMongoDb();
            repeatable.Clear();
            Assert.Equal("5a53665b000002caca000005", repeatable.MakeId(2, 5));
            // Setting Gadget's index makes GenerateNewId continue from the MakeId result. The
            // counter is shared with the context's generator, so the insert gets the next id.
            UnitTestIdbGeneratorMongoDb.ClassIndexes[typeof(Gadget)] = 2;
            Assert.Equal("5a53665b000002caca000006", repeatable.GenerateNewId(typeof(Gadget)));
            var gadget = new Gadget { Name = "id" };
            context.Insert(gadget);
            Assert.Equal("5a53665b000002caca000007", gadget.Id);
            // Clear also drops the Gadget index, so the next id is the same one the error test
            // uses for an unstored entity.
            repeatable.Clear();
            Assert.Equal("5a53665b000000caca000001", repeatable.GenerateNewId(typeof(Gadget)));
        }
    }
}
