/*
 * Defines the entity model the NormeVan tests store and the helper that gives each test an empty
 * database. Gadget properties map to short Mongo field names through IdbProperty, with a foreign
 * key and a link to GadgetOwner, which links back. BigGadget is a subtype and GadgetFeature an
 * ExtendedEnum. NormeVanStore.Context points the Idb factory at one shared server, maps these
 * types, drops the database and returns a context; Raw reads a stored document directly.
 */
using System.Drawing;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoServer;
using NormeVan.Idb;
using PrirerenStd.Mapping;
using PrirerenStd.SystemExt.Utils;
using PrirerenStdDatabase;
using PrirerenStdDatabase.Attributes;
using PrirerenStdDatabase.Context;
using PrirerenStdDatabase.Entity;
using PrirerenStdDatabase.Enums;
using PrirerenStdDatabase.Interfaces;
using PrirerenStdDatabase.Mapping;
using PrirerenStdDatabase.Service.Files;

namespace BackEnd.Tests.NormeVan
{
    public enum GadgetLevel { Low, High }

    public class GadgetFeature : ExtendedEnum
    {
        protected GadgetFeature(string name, int value) : base(name, value) { }

        [EnumValue(1)]
        public static GadgetFeature First { get; private set; } = null!;

        [EnumValue(2)]
        public static GadgetFeature Second { get; private set; } = null!;

        /// <summary>
        /// Init&lt;GadgetFeature&gt;() runs from the static constructor, before any static property
        /// is first read.
        /// </summary>
        static GadgetFeature() => Init<GadgetFeature>();
    }

    public class Gadget : IdbEntity
    {
        /// <summary>
        /// IndexType.Inc gives the "nm_Inc" index that IdbTests looks for.
        /// </summary>
        [IdbProperty("nm", Index = IndexType.Inc)] public string Name { get; set; }
        [IdbProperty("c")] public int Count { get; set; }
        [IdbProperty("m")] public Dictionary<string, long?> Months { get; set; } = new();
        [IdbProperty("k")] public Dictionary<double, double> Keys { get; set; } = new();
        [IdbProperty("lv")] public GadgetLevel Level { get; set; }
        [IdbProperty("col")] public Color Color { get; set; }
        [IdbProperty("pr")] public decimal Price { get; set; }
        [IdbProperty("at")] public DateTime At { get; set; }
        [IdbProperty("end")] public DateTime? End { get; set; }
        [IdbProperty("fe")] public GadgetFeature? Feature { get; set; }
        [IdbProperty("pt")] public GadgetPart? Part { get; set; }
        [IdbProperty("file")] public FileMetadata? File { get; set; }
        /// <summary>
        /// Stored as an ObjectId under "own"; Owner refers to it by nameof, and ResolveLink fills
        /// Owner from it.
        /// </summary>
        [IdbForeignKey("own")] public string? OwnerId { get; set; }
        [IdbLink(nameof(OwnerId))] public IdbLink<GadgetOwner> Owner { get; set; } = new();
    }

    /// <summary>
    /// Has no IdbProperty attributes; its null members read back as null.
    /// </summary>
    public class GadgetPart
    {
        public GadgetFeature? Feature { get; set; }
        public Dictionary<double, double>? Keys { get; set; }
    }

    public class BigGadget : Gadget
    {
        [IdbProperty("x")] public string Extra { get; set; }
    }

    public class GadgetOwner : IdbEntity
    {
        [IdbProperty("on")] public string Name { get; set; }
        /// <summary>
        /// Filled by ResolveLink with the gadgets whose OwnerId is this owner's Id.
        /// </summary>
        [IdbCollectionLink(nameof(Gadget.OwnerId))] public IdbCollectionLink<Gadget> Gadgets { get; set; } = new();
    }

    /// <summary>
    /// The MongoDB stand-in started once in this process, with the test entities mapped on it through
    /// PRIREREN_MONGO_HOST and the repeatable id generator.
    /// </summary>
    internal static class NormeVanStore
    {
        /// <summary>
        /// Started once, when NormeVanStore is first used; every context connects to its
        /// ConnectionString.
        /// </summary>
        private static readonly MongoStandIn Server = MongoStandIn.Start(0);

        public static IIdbContext Context()
        {
            Environment.SetEnvironmentVariable(IdbFactory.LocalMongoHostVariable, Server.ConnectionString);
            var scope = IdbFactory.Instance.LocalMongoContext;
            scope.DatabaseName = "NormeVanTests";
            // UnitTestImplementation makes contexts use the repeatable id generator checked in
            // IdbTests.
            IdbContextFactory.Implementation = IdbMongoFactory.UnitTestImplementation;
            IdbMapper.Instance.MapEntity(typeof(Gadget), "Gadgets", scope);
            IdbMapper.Instance.MapEntity(typeof(GadgetOwner), "GadgetOwners", scope);
            ExtendedEnumMapper.Instance.MapExtendedEnum<GadgetFeature>();
            var context = IdbContextFactory.Implementation.MakeContext();
            // Dropping the database means each test starts with no documents left by earlier
            // tests.
            context.DropDatabase(scope);
            return context;
        }

        public static BsonDocument Raw(string collection, string name)
        {
            // Single throws unless exactly one document in the collection has that "nm" value.
            return new MongoClient(Server.ConnectionString).GetDatabase("NormeVanTests").GetCollection<BsonDocument>(collection)
                .Find(new BsonDocument("nm", name)).Single();
        }
    }
}
