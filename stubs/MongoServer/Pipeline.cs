// Stand-in of the MongoDB server for the project's tests and runs. This file holds the
// aggregation stages the driver's LINQ provider emits: $match, $limit, $skip, $sort, $project,
// $count, $group (with $sum, $avg, $min, $max, $first, $last, $push) and $replaceRoot.
using MongoDB.Bson;

namespace MongoServer
{
    internal static class Pipeline
    {
        public static List<BsonDocument> Run(IEnumerable<BsonDocument> input, BsonArray pipeline)
        {
            var documents = input;
            foreach (var stageValue in pipeline) {
                var stage = stageValue.AsBsonDocument;
                if (stage.ElementCount != 1)
                    throw new MongoError(40323, "Location40323", "A pipeline stage specification object must contain exactly one field.");
                var name = stage.GetElement(0).Name;
                var arg = stage[0];
                documents = name switch {
                    "$match" => documents.Where(d => DocumentQuery.Matches(d, arg.AsBsonDocument)),
                    "$limit" => documents.Take(arg.ToInt32()),
                    "$skip" => documents.Skip(arg.ToInt32()),
                    "$sort" => DocumentQuery.Sort(documents, arg.AsBsonDocument),
                    "$project" => documents.Select(d => DocumentQuery.Project(d, arg.AsBsonDocument)),
                    "$count" => Count(documents, arg.AsString),
                    "$group" => Group(documents, arg.AsBsonDocument),
                    "$replaceRoot" => documents.Select(d => ReplaceRoot(d, arg.AsBsonDocument["newRoot"])),
                    _ => throw new MongoError(40324, "Location40324", $"Unrecognized pipeline stage name: '{name}'"),
                };
                documents = documents.ToList(); // each stage sees the finished output of the previous one
            }
            return documents.ToList();
        }

        /// <summary>One document {name: count}, or none when nothing came in.</summary>
        private static IEnumerable<BsonDocument> Count(IEnumerable<BsonDocument> documents, string name)
        {
            var count = documents.Count();
            return count == 0 ? [] : [new BsonDocument(name, count)];
        }

        private static BsonDocument ReplaceRoot(BsonDocument document, BsonValue newRoot)
            => DocumentQuery.Evaluate(newRoot, document) as BsonDocument
               ?? throw new MongoError(40228, "Location40228", $"'newRoot' expression must evaluate to an object, but resulting value was: {DocumentQuery.Evaluate(newRoot, document)?.ToString() ?? "MISSING"}");

        private static List<BsonDocument> Group(IEnumerable<BsonDocument> documents, BsonDocument spec)
        {
            var groups = new List<(BsonValue Key, List<BsonDocument> Members)>();
            foreach (var document in documents) {
                var key = DocumentQuery.Evaluate(spec["_id"], document) ?? BsonNull.Value;
                var index = groups.FindIndex(g => DocumentQuery.Equal(g.Key, key));
                if (index < 0)
                    groups.Add((key, [document]));
                else
                    groups[index].Members.Add(document);
            }

            var results = new List<BsonDocument>();
            foreach (var (key, members) in groups) {
                var result = new BsonDocument("_id", key);
                foreach (var field in spec.Where(e => e.Name != "_id")) {
                    var accumulator = field.Value.AsBsonDocument.GetElement(0);
                    var values = members.Select(m => DocumentQuery.Evaluate(accumulator.Value, m)).ToList();
                    result[field.Name] = Accumulate(accumulator.Name, values);
                }
                results.Add(result);
            }
            return results;
        }

        /// <summary>Folds a group's values; missing values are null here, and $sum/$avg/$min/$max skip nulls.</summary>
        private static BsonValue Accumulate(string name, List<BsonValue?> values)
        {
            var present = values.Where(v => v != null && !v.IsBsonNull).Select(v => v!).ToList();
            var numbers = present.Where(v => v.IsNumeric).ToList();
            var ordered = present.OrderBy(v => v, Comparer<BsonValue>.Create(DocumentQuery.Compare)).ToList();
            return name switch {
                "$sum" => numbers.Aggregate((BsonValue)new BsonInt32(0), Updates.Add),
                "$avg" => numbers.Count == 0 ? BsonNull.Value : new BsonDouble(numbers.Average(v => v.ToDouble())),
                "$min" => ordered.Count == 0 ? BsonNull.Value : ordered[0],
                "$max" => ordered.Count == 0 ? BsonNull.Value : ordered[^1],
                "$first" => values.Count == 0 ? BsonNull.Value : values[0] ?? BsonNull.Value,
                "$last" => values.Count == 0 ? BsonNull.Value : values[^1] ?? BsonNull.Value,
                "$push" => new BsonArray(values.Where(v => v != null)),
                _ => throw new MongoError(15952, "Location15952", $"unknown group operator '{name}'"),
            };
        }
    }
}
