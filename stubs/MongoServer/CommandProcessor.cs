// Stand-in of the MongoDB server for the project's tests and runs. This file holds the in-memory
// databases and the commands the driver sends for NormeVan: handshake, CRUD, aggregate, cursors,
// indexes (unique ones enforced) and collection/database drops. GridFS needs nothing more: its
// buckets are the plain collections "B.files" and "B.chunks".
using MongoDB.Bson;
using MongoDB.Bson.IO;

namespace MongoServer
{
    /// <summary>A server error as the driver expects it: a numeric code, a code name and a message.</summary>
    internal sealed class MongoError(int code, string codeName, string message) : Exception(message)
    {
        public int Code { get; } = code;
        public string CodeName { get; } = codeName;
    }

    /// <summary>One collection: its documents in insertion order and its index specifications.</summary>
    internal sealed class Collection
    {
        public List<BsonDocument> Documents { get; } = [];
        public List<BsonDocument> Indexes { get; } = [new BsonDocument { { "v", 2 }, { "key", new BsonDocument("_id", 1) }, { "name", "_id_" } }];
    }

    internal sealed class CommandProcessor
    {
        private const int MaxBatchBytes = 15 * 1024 * 1024;
        private static readonly BsonBinaryWriterSettings _writerSettings = new() { MaxDocumentSize = 48_000_000 };

        private readonly object _gate = new();
        private readonly Dictionary<string, Dictionary<string, Collection>> _databases = [];
        private readonly Dictionary<long, (Queue<BsonDocument> Remaining, int? BatchSize)> _cursors = [];
        private long _lastCursorId;
        private int _lastConnectionId;

        public int NewConnectionId() => Interlocked.Increment(ref _lastConnectionId);

        /// <summary>Runs one command against the database and returns the encoded reply, with ok:1 or the error.</summary>
        public byte[] Run(string database, BsonDocument command, int connectionId)
        {
            BsonDocument reply;
            lock (_gate) {
                try {
                    reply = Dispatch(command.GetElement(0).Name, database, command, connectionId);
                    reply["ok"] = 1.0;
                }
                catch (MongoError error) {
                    reply = new BsonDocument { { "ok", 0.0 }, { "errmsg", error.Message }, { "code", error.Code }, { "codeName", error.CodeName } };
                }
                catch (Exception ex) when (ex is InvalidCastException or KeyNotFoundException or ArgumentException or FormatException or OverflowException) {
                    reply = new BsonDocument { { "ok", 0.0 }, { "errmsg", ex.Message }, { "code", 2 }, { "codeName", "BadValue" } };
                }
                // Encoded under the lock: the reply may hold stored documents that other connections change.
                return reply.ToBson(writerSettings: _writerSettings);
            }
        }

        private BsonDocument Dispatch(string name, string database, BsonDocument command, int connectionId)
        {
            switch (name) {
                case "hello" or "isMaster" or "ismaster":
                    return new BsonDocument {
                        { "helloOk", true },
                        { name == "hello" ? "isWritablePrimary" : "ismaster", true },
                        { "maxBsonObjectSize", 16 * 1024 * 1024 },
                        { "maxMessageSizeBytes", 48_000_000 },
                        { "maxWriteBatchSize", 100_000 },
                        { "localTime", new BsonDateTime(DateTime.UtcNow) },
                        { "logicalSessionTimeoutMinutes", 30 },
                        { "connectionId", connectionId },
                        { "minWireVersion", 0 },
                        { "maxWireVersion", 21 },
                        { "readOnly", false },
                    };
                case "insert": return Insert(database, command);
                case "update": return Update(database, command);
                case "delete": return Delete(database, command);
                case "find": return Find(database, command);
                case "aggregate": return Aggregate(database, command);
                case "distinct": return Distinct(database, command);
                case "getMore": return GetMore(command);
                case "killCursors": return KillCursors(command);
                case "drop": return Drop(database, command);
                case "dropDatabase":
                    _databases.Remove(database);
                    return new BsonDocument("dropped", database);
                case "createIndexes": return CreateIndexes(database, command);
                case "listIndexes": return ListIndexes(database, command);
                case "dropIndexes": return DropIndexes(database, command);
                default: throw new MongoError(59, "CommandNotFound", $"the stand-in does not serve the command {name}");
            }
        }

        //= Storage ===========================================================

        private Collection? Lookup(string database, string name)
            => _databases.TryGetValue(database, out var collections) && collections.TryGetValue(name, out var collection) ? collection : null;

        private Collection GetOrCreate(string database, string name)
        {
            if (!_databases.TryGetValue(database, out var collections))
                _databases[database] = collections = [];
            if (!collections.TryGetValue(name, out var collection))
                collections[name] = collection = new Collection();
            return collection;
        }

        private Collection RequireCollection(string database, string name)
            => Lookup(database, name) ?? throw new MongoError(26, "NamespaceNotFound", $"there is no collection {database}.{name}");

        private static BsonDocument Filter(BsonDocument command, string field)
            => command.TryGetValue(field, out var filter) && filter.IsBsonDocument ? filter.AsBsonDocument : [];

        private IEnumerable<BsonDocument> Matching(string database, string name, BsonDocument filter)
            => (Lookup(database, name)?.Documents ?? []).Where(d => DocumentQuery.Matches(d, filter));

        /// <summary>The key of a document under an index: the values of the index fields, missing as null.</summary>
        private static BsonArray KeyOf(BsonDocument index, BsonDocument document)
            => new(index["key"].AsBsonDocument.Names.Select(field => Updates.Get(document, field) ?? BsonNull.Value));

        private static bool IsUnique(BsonDocument index) => index["name"] == "_id_" || index.GetValue("unique", false).ToBoolean();

        /// <summary>Throws the duplicate key error (11000) if the document collides with another under a unique index.</summary>
        private static void CheckUnique(string ns, Collection collection, BsonDocument document, BsonDocument? replacing)
        {
            foreach (var index in collection.Indexes.Where(IsUnique)) {
                var key = KeyOf(index, document);
                if (collection.Documents.Any(other => !ReferenceEquals(other, replacing) && DocumentQuery.Equal(KeyOf(index, other), key)))
                    throw DuplicateKey(ns, index, key);
            }
        }

        private static MongoError DuplicateKey(string ns, BsonDocument index, BsonArray key)
        {
            var names = index["key"].AsBsonDocument.Names.ToList();
            var shown = string.Join(", ", names.Select((n, i) => $"{n}: {key[i]}"));
            return new MongoError(11000, "DuplicateKey", $"{ns}: the unique index {index["name"]} holds {{ {shown} }} already");
        }

        //= Writes ============================================================

        private static BsonDocument WriteError(int index, MongoError error)
            => new() { { "index", index }, { "code", error.Code }, { "codeName", error.CodeName }, { "errmsg", error.Message } };

        private static BsonDocument WriteReply(int n, BsonArray errors, BsonDocument? extra = null)
        {
            var reply = new BsonDocument("n", n);
            if (extra != null)
                reply.AddRange(extra);
            if (errors.Count > 0)
                reply["writeErrors"] = errors;
            return reply;
        }

        private BsonDocument Insert(string database, BsonDocument command)
        {
            var name = command["insert"].AsString;
            var collection = GetOrCreate(database, name);
            var ordered = command.GetValue("ordered", true).ToBoolean();
            var documents = command["documents"].AsBsonArray;
            var errors = new BsonArray();
            var n = 0;
            for (var i = 0; i < documents.Count; i++) {
                var document = documents[i].AsBsonDocument;
                try {
                    if (!document.Contains("_id"))
                        document.InsertAt(0, new BsonElement("_id", ObjectId.GenerateNewId()));
                    CheckUnique($"{database}.{name}", collection, document, null);
                    collection.Documents.Add(document);
                    n++;
                }
                catch (MongoError error) {
                    errors.Add(WriteError(i, error));
                    if (ordered)
                        break;
                }
            }
            return WriteReply(n, errors);
        }

        private BsonDocument Update(string database, BsonDocument command)
        {
            var name = command["update"].AsString;
            var ns = $"{database}.{name}";
            var ordered = command.GetValue("ordered", true).ToBoolean();
            var statements = command["updates"].AsBsonArray;
            var errors = new BsonArray();
            int n = 0, modified = 0;
            for (var i = 0; i < statements.Count; i++) {
                var statement = statements[i].AsBsonDocument;
                try {
                    // One document per statement: NormeVan sends no multi update.
                    var matches = Matching(database, name, Filter(statement, "q")).Take(1).ToList();
                    foreach (var document in matches) {
                        var collection = Lookup(database, name)!;
                        var updated = Updates.Apply(document, statement["u"].AsBsonDocument);
                        n++;
                        if (updated.Equals(document))
                            continue;
                        CheckUnique(ns, collection, updated, document);
                        collection.Documents[collection.Documents.FindIndex(d => ReferenceEquals(d, document))] = updated;
                        modified++;
                    }
                }
                catch (MongoError error) {
                    errors.Add(WriteError(i, error));
                    if (ordered)
                        break;
                }
            }
            return WriteReply(n, errors, new BsonDocument("nModified", modified));
        }

        private BsonDocument Delete(string database, BsonDocument command)
        {
            var name = command["delete"].AsString;
            var n = 0;
            foreach (var statement in command["deletes"].AsBsonArray.Select(s => s.AsBsonDocument)) {
                var limit = statement.GetValue("limit", 0).ToInt32();
                var matches = Matching(database, name, Filter(statement, "q")).Take(limit == 1 ? 1 : int.MaxValue);
                var removed = new HashSet<BsonDocument>(matches, ReferenceEqualityComparer.Instance);
                n += Lookup(database, name)?.Documents.RemoveAll(removed.Contains) ?? 0;
            }
            return WriteReply(n, []);
        }

        //= Reads and cursors =================================================

        private BsonDocument Find(string database, BsonDocument command)
        {
            var name = command["find"].AsString;
            var documents = Matching(database, name, Filter(command, "filter"));
            if (command.TryGetValue("sort", out var sort) && sort.IsBsonDocument)
                documents = DocumentQuery.Sort(documents, sort.AsBsonDocument);
            if (command.TryGetValue("skip", out var skip))
                documents = documents.Skip(skip.ToInt32());
            var limit = command.GetValue("limit", 0).ToInt64();
            var singleBatch = command.GetValue("singleBatch", false).ToBoolean() || limit < 0;
            if (limit != 0)
                documents = documents.Take((int)Math.Abs(limit));
            if (command.TryGetValue("projection", out var projection) && projection.IsBsonDocument)
                documents = documents.Select(d => DocumentQuery.Project(d, projection.AsBsonDocument)).ToList();
            int? batchSize = command.TryGetValue("batchSize", out var size) ? size.ToInt32() : null;
            return CursorReply($"{database}.{name}", documents, batchSize, singleBatch);
        }

        private BsonDocument Aggregate(string database, BsonDocument command)
        {
            var name = command["aggregate"].AsString;
            var results = Pipeline.Run(Lookup(database, name)?.Documents ?? [], command["pipeline"].AsBsonArray);
            int? batchSize = command.TryGetValue("cursor", out var cursor) && cursor.AsBsonDocument.TryGetValue("batchSize", out var size) ? size.ToInt32() : null;
            return CursorReply($"{database}.{name}", results, batchSize, singleBatch: false);
        }

        /// <summary>
        /// The first batch of a result; what does not fit (batchSize, or about 15 MB) stays behind
        /// a cursor for getMore, unless the caller asked for a single batch.
        /// </summary>
        private BsonDocument CursorReply(string ns, IEnumerable<BsonDocument> documents, int? batchSize, bool singleBatch)
        {
            var rest = new Queue<BsonDocument>(documents);
            var batch = NextBatch(rest, batchSize);
            long id = 0;
            if (rest.Count > 0 && !singleBatch) {
                id = ++_lastCursorId;
                // A cursor held here lives until getMore drains it or killCursors removes it; it
                // never times out. MongoDB closes cursors that sit idle (ten minutes by default).
                _cursors[id] = (new Queue<BsonDocument>(rest.Select(d => d.DeepClone().AsBsonDocument)), batchSize);
            }
            return new BsonDocument("cursor", new BsonDocument { { "firstBatch", batch }, { "id", new BsonInt64(id) }, { "ns", ns } });
        }

        private static BsonArray NextBatch(Queue<BsonDocument> rest, int? batchSize)
        {
            var batch = new BsonArray();
            var bytes = 0;
            // With no batchSize, the only limit on a batch is its size in bytes, so a first batch
            // can hold far more than 101 documents; MongoDB returns at most 101 documents in a
            // first batch when no batchSize is given. A batchSize of 0 is also treated as no limit
            // here, whereas MongoDB returns an empty first batch and leaves every document behind
            // the cursor. Example: 500 small documents with no batchSize come back in one
            // firstBatch with cursor id 0.
            while (rest.Count > 0 && (batchSize is null or <= 0 || batch.Count < batchSize) && (batch.Count == 0 || bytes < MaxBatchBytes)) {
                var document = rest.Dequeue();
                bytes += document.ToBson(writerSettings: _writerSettings).Length;
                batch.Add(document);
            }
            return batch;
        }

        private BsonDocument GetMore(BsonDocument command)
        {
            var id = command["getMore"].ToInt64();
            if (!_cursors.TryGetValue(id, out var cursor))
                throw new MongoError(43, "CursorNotFound", $"there is no cursor {id}");
            int? batchSize = command.TryGetValue("batchSize", out var size) ? size.ToInt32() : cursor.BatchSize;
            var batch = NextBatch(cursor.Remaining, batchSize);
            if (cursor.Remaining.Count == 0) {
                _cursors.Remove(id);
                id = 0;
            }
            var ns = $"{command["$db"]}.{command["collection"]}";
            return new BsonDocument("cursor", new BsonDocument { { "nextBatch", batch }, { "id", new BsonInt64(id) }, { "ns", ns } });
        }

        private BsonDocument KillCursors(BsonDocument command)
        {
            var ids = command["cursors"].AsBsonArray.Select(v => v.ToInt64()).ToList();
            var killed = ids.Where(_cursors.Remove).ToList();
            return new BsonDocument {
                { "cursorsKilled", new BsonArray(killed) },
                { "cursorsNotFound", new BsonArray(ids.Except(killed)) },
                { "cursorsAlive", new BsonArray() },
                { "cursorsUnknown", new BsonArray() },
            };
        }

        /// <summary>The distinct values of a field; values inside arrays count one by one.</summary>
        private BsonDocument Distinct(string database, BsonDocument command)
        {
            var values = new BsonArray();
            foreach (var document in Matching(database, command["distinct"].AsString, Filter(command, "query"))) {
                foreach (var found in DocumentQuery.Collect(document, command["key"].AsString)) {
                    foreach (var value in found is BsonArray array ? array : [found]) {
                        if (!values.Any(v => DocumentQuery.Equal(v, value)))
                            values.Add(value);
                    }
                }
            }
            return new BsonDocument("values", values);
        }

        //= Collections and indexes ===========================================

        private BsonDocument Drop(string database, BsonDocument command)
        {
            var name = command["drop"].AsString;
            var collection = Lookup(database, name);
            if (collection == null)
                return [];
            _databases[database].Remove(name);
            return new BsonDocument { { "nIndexesWas", collection.Indexes.Count }, { "ns", $"{database}.{name}" } };
        }

        private BsonDocument CreateIndexes(string database, BsonDocument command)
        {
            var name = command["createIndexes"].AsString;
            var created = Lookup(database, name) == null;
            var collection = GetOrCreate(database, name);
            var before = collection.Indexes.Count;
            foreach (var spec in command["indexes"].AsBsonArray.Select(v => v.AsBsonDocument)) {
                var indexName = spec["name"].AsString;
                var sameName = collection.Indexes.FirstOrDefault(ix => ix["name"] == indexName);
                if (sameName != null) {
                    if (!DocumentQuery.Equal(sameName["key"], spec["key"]))
                        throw new MongoError(86, "IndexKeySpecsConflict", $"the index {indexName} exists with other keys: {sameName["key"]}");
                    continue;
                }
                var sameKey = collection.Indexes.FirstOrDefault(ix => DocumentQuery.Equal(ix["key"], spec["key"]));
                if (sameKey != null)
                    throw new MongoError(85, "IndexOptionsConflict", $"these keys are indexed already, as {sameKey["name"]}");

                var index = new BsonDocument("v", 2);
                index.AddRange(spec.Where(e => e.Name != "v"));
                if (IsUnique(index)) {
                    var seen = new List<BsonArray>();
                    foreach (var key in collection.Documents.Select(d => KeyOf(index, d))) {
                        if (seen.Any(k => DocumentQuery.Equal(k, key)))
                            throw DuplicateKey($"{database}.{name}", index, key);
                        seen.Add(key);
                    }
                }
                collection.Indexes.Add(index);
            }
            return new BsonDocument {
                { "numIndexesBefore", before },
                { "numIndexesAfter", collection.Indexes.Count },
                { "createdCollectionAutomatically", created },
            };
        }

        private BsonDocument ListIndexes(string database, BsonDocument command)
        {
            var name = command["listIndexes"].AsString;
            var collection = RequireCollection(database, name);
            return CursorReply($"{database}.{name}", collection.Indexes.Select(ix => ix.DeepClone().AsBsonDocument).ToList(), null, singleBatch: false);
        }

        /// <summary>Drops all indexes but _id_, as NormeVan's RemoveCollectionIndexes asks ("*").</summary>
        private BsonDocument DropIndexes(string database, BsonDocument command)
        {
            var collection = RequireCollection(database, command["dropIndexes"].AsString);
            var was = collection.Indexes.Count;
            // The "index" field of the command is not read, so a request to drop one named index
            // still drops every index but _id_. MongoDB drops only the named index, or the listed
            // ones, and drops them all only for "*".
            collection.Indexes.RemoveAll(ix => ix["name"] != "_id_");
            return new BsonDocument("nIndexesWas", was);
        }
    }
}
