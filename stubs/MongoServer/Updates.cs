// Stand-in of the MongoDB server for the project's tests and runs. This file holds the update
// operators NormeVan sends: $set and $inc.
using MongoDB.Bson;

namespace MongoServer
{
    internal static class Updates
    {
        /// <summary>
        /// Applies an update to a copy of the document and returns the copy; the stored document is
        /// left alone so a failed unique check can simply drop the copy.
        /// </summary>
        public static BsonDocument Apply(BsonDocument document, BsonDocument update)
        {
            var result = document.DeepClone().AsBsonDocument;
            foreach (var op in update) {
                foreach (var field in op.Value.AsBsonDocument) {
                    switch (op.Name) {
                        case "$set": SetPath(result, field.Name, field.Value); break;
                        case "$inc": Increment(result, field.Name, field.Value); break;
                        default: throw new MongoError(9, "FailedToParse", $"the stand-in has no update operator {op.Name}");
                    }
                }
            }

            if (document.TryGetValue("_id", out var before) && !(result.TryGetValue("_id", out var after) && DocumentQuery.Equal(before, after)))
                throw new MongoError(66, "ImmutableField", "_id can't change");
            return result;
        }

        private static void Increment(BsonDocument document, string path, BsonValue amount)
        {
            if (!amount.IsNumeric)
                throw new MongoError(14, "TypeMismatch", $"{path} can't be increased by {amount}, which is not a number");
            var current = Get(document, path);
            if (current == null) {
                SetPath(document, path, amount);
                return;
            }
            if (!current.IsNumeric)
                throw new MongoError(14, "TypeMismatch", $"{path} of {document.GetValue("_id", BsonNull.Value)} holds a {current.BsonType}, not a number");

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
                    throw new MongoError(28, "PathNotViable", $"{parts[i - 1]} holds {current}: {parts[i]} can't be set in it");
                }
            }
        }
    }
}
