// Stand-in of the MongoDB server for the project's tests and runs. This file holds the update
// operators ($set, $inc, $unset, $setOnInsert), whole-document replacement and the document an
// upsert starts from.
using MongoDB.Bson;

namespace MongoServer
{
    internal static class Updates
    {
        /// <summary>
        /// Applies an update to a copy of the document and returns the copy; the stored document is
        /// left alone so a failed unique check can simply drop the copy.
        /// </summary>
        public static BsonDocument Apply(BsonDocument document, BsonDocument update, bool inserting)
        {
            BsonDocument result;
            if (!update.Names.Any(n => n.StartsWith('$'))) {
                // A replacement keeps the _id of the stored document.
                result = new BsonDocument();
                if (document.TryGetValue("_id", out var id))
                    result["_id"] = id;
                foreach (var element in update)
                    result[element.Name] = element.Value;
            }
            else {
                result = document.DeepClone().AsBsonDocument;
                foreach (var op in update) {
                    foreach (var field in op.Value.AsBsonDocument) {
                        switch (op.Name) {
                            case "$set": SetPath(result, field.Name, field.Value); break;
                            case "$setOnInsert": if (inserting) SetPath(result, field.Name, field.Value); break;
                            case "$unset": Unset(result, field.Name); break;
                            case "$inc": Increment(result, field.Name, field.Value); break;
                            default: throw new MongoError(9, "FailedToParse", $"Unknown modifier: {op.Name}. Expected a valid update modifier or pipeline-style update specified as an array");
                        }
                    }
                }
            }

            if (document.TryGetValue("_id", out var before) && !(result.TryGetValue("_id", out var after) && DocumentQuery.Equal(before, after)))
                throw new MongoError(66, "ImmutableField", "Performing an update on the path '_id' would modify the immutable field '_id'");
            return result;
        }

        private static void Increment(BsonDocument document, string path, BsonValue amount)
        {
            if (!amount.IsNumeric)
                throw new MongoError(14, "TypeMismatch", $"Cannot increment with non-numeric argument: {{{path}: {amount}}}");
            var current = Get(document, path);
            if (current == null) {
                SetPath(document, path, amount);
                return;
            }
            if (!current.IsNumeric)
                throw new MongoError(14, "TypeMismatch", $"Cannot apply $inc to a value of non-numeric type. {{_id: {document.GetValue("_id", BsonNull.Value)}}} has the field '{path}' of non-numeric type {current.BsonType}");

            SetPath(document, path, Add(current, amount));
        }

        /// <summary>Adds two numbers with the server's type widening (int32, int64, double, decimal).</summary>
        public static BsonValue Add(BsonValue a, BsonValue b)
        {
            if (a.IsDecimal128 || b.IsDecimal128)
                return new BsonDecimal128(a.ToDecimal() + b.ToDecimal());
            if (a.IsDouble || b.IsDouble)
                return new BsonDouble(a.ToDouble() + b.ToDouble());
            var total = a.ToInt64() + b.ToInt64();
            return a.IsInt32 && b.IsInt32 && total is >= int.MinValue and <= int.MaxValue ? new BsonInt32((int)total) : new BsonInt64(total);
        }

        /// <summary>The value at a dotted path (numeric parts index arrays), or null when missing.</summary>
        public static BsonValue? Get(BsonValue current, string path)
        {
            foreach (var part in path.Split('.')) {
                if (current is BsonDocument document && document.TryGetValue(part, out var value))
                    current = value;
                else if (current is BsonArray array && int.TryParse(part, out var index) && index >= 0 && index < array.Count)
                    current = array[index];
                else
                    return null;
            }
            return current;
        }

        /// <summary>Sets a dotted path, creating the missing documents on the way ("cpm.2025-01").</summary>
        public static void SetPath(BsonDocument document, string path, BsonValue value)
        {
            var parts = path.Split('.');
            BsonValue current = document;
            for (var i = 0; i < parts.Length; i++) {
                var last = i == parts.Length - 1;
                if (current is BsonDocument d) {
                    if (last) {
                        d[parts[i]] = value;
                        return;
                    }
                    if (!d.TryGetValue(parts[i], out var next)) {
                        next = new BsonDocument();
                        d[parts[i]] = next;
                    }
                    current = next;
                }
                else if (current is BsonArray a && int.TryParse(parts[i], out var index) && index >= 0) {
                    while (a.Count <= index)
                        a.Add(BsonNull.Value);
                    if (last) {
                        a[index] = value;
                        return;
                    }
                    if (a[index].IsBsonNull)
                        a[index] = new BsonDocument();
                    current = a[index];
                }
                else {
                    throw new MongoError(28, "PathNotViable", $"Cannot create field '{parts[i]}' in element {{{parts[i - 1]}: {current}}}");
                }
            }
        }

        /// <summary>Removes a dotted path; an array element is set to null, as the server does.</summary>
        public static void Unset(BsonDocument document, string path)
        {
            var dot = path.LastIndexOf('.');
            var parent = dot < 0 ? document : Get(document, path[..dot]);
            var name = path[(dot + 1)..];
            if (parent is BsonDocument d)
                d.Remove(name);
            else if (parent is BsonArray a && int.TryParse(name, out var index) && index >= 0 && index < a.Count)
                a[index] = BsonNull.Value;
        }

        /// <summary>The document an upsert starts from: the equality conditions of its query.</summary>
        public static BsonDocument FromQuery(BsonDocument query, BsonDocument? into = null)
        {
            into ??= new BsonDocument();
            foreach (var element in query) {
                if (element.Name == "$and") {
                    foreach (var sub in element.Value.AsBsonArray)
                        FromQuery(sub.AsBsonDocument, into);
                }
                else if (!element.Name.StartsWith('$')) {
                    if (!DocumentQuery.IsOperatorDocument(element.Value))
                        SetPath(into, element.Name, element.Value);
                    else if (element.Value.AsBsonDocument.TryGetValue("$eq", out var value))
                        SetPath(into, element.Name, value);
                }
            }
            return into;
        }
    }
}
