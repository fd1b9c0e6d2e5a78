// Stand-in of the MongoDB server for the project's tests and runs. This file holds the
// aggregation stages the driver's LINQ provider emits for Idb's queries: $match, $limit, $project,
// $count and $group with $sum.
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
                    throw new MongoError(40323, "Location40323", $"a stage holds one operator, not {stage.ElementCount}");
                var name = stage.GetElement(0).Name;
                var arg = stage[0];
                documents = name switch {
                    "$match" => documents.Where(d => DocumentQuery.Matches(d, arg.AsBsonDocument)),
                    "$limit" => documents.Take(arg.ToInt32()),
                    "$project" => documents.Select(d => DocumentQuery.Project(d, arg.AsBsonDocument)),
                    "$count" => Count(documents, arg.AsString),
                    "$group" => Group(documents, arg.AsBsonDocument),
                    _ => throw new MongoError(40324, "Location40324", $"the stand-in has no stage {name}"),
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

        /// <summary>Folds a group's values; only $sum is served, and it skips what is not a number.</summary>
        private static BsonValue Accumulate(string name, List<BsonValue?> values)
            => name == "$sum"
                ? values.Where(v => v is { IsNumeric: true }).Aggregate((BsonValue)new BsonInt32(0), (a, b) => Updates.Add(a, b!))
                : throw new MongoError(15952, "Location15952", $"the stand-in has no accumulator {name}");
    }
}
