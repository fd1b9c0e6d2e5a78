// Stand-in of the MongoDB server for the project's tests and runs. This file holds what the
// server does with one document: value ordering, dotted paths, the query filter matcher,
// sorting, projections and the field-path expressions of the aggregation stages.
using System.Text.RegularExpressions;
using MongoDB.Bson;

namespace MongoServer
{
    /// <summary>
    /// Orders BSON values, walks dotted paths, matches query filters, sorts documents and projects
    /// them as the MongoDB server does, but only for a subset of what the server accepts; outside
    /// that subset this stub either throws a BadValue error or behaves differently, as noted below.
    /// </summary>
    internal static class DocumentQuery
    {
        //= Ordering ==========================================================

        /// <summary>The server's ordering of types: values of different brackets never compare equal.</summary>
        private static int Bracket(BsonValue v) => v.BsonType switch {
            BsonType.MinKey => 1,
            BsonType.Null or BsonType.Undefined => 2,
            BsonType.Int32 or BsonType.Int64 or BsonType.Double or BsonType.Decimal128 => 3,
            BsonType.String or BsonType.Symbol => 4,
            BsonType.Document => 5,
            BsonType.Array => 6,
            BsonType.Binary => 7,
            BsonType.ObjectId => 8,
            BsonType.Boolean => 9,
            BsonType.DateTime => 10,
            BsonType.Timestamp => 11,
            BsonType.RegularExpression => 12,
            BsonType.MaxKey => 14,
            _ => 13,
        };

        public static bool SameBracket(BsonValue a, BsonValue b) => Bracket(a) == Bracket(b);

        public static int Compare(BsonValue a, BsonValue b)
        {
            var bracket = Bracket(a).CompareTo(Bracket(b));
            if (bracket != 0)
                return bracket;
            switch (a.BsonType) {
                case BsonType.Int32 or BsonType.Int64 or BsonType.Double or BsonType.Decimal128:
                    if (a.BsonType is BsonType.Int32 or BsonType.Int64 && b.BsonType is BsonType.Int32 or BsonType.Int64)
                        return a.ToInt64().CompareTo(b.ToInt64());
                    if (a.BsonType == BsonType.Decimal128 || b.BsonType == BsonType.Decimal128)
                        return a.ToDecimal().CompareTo(b.ToDecimal());
                    return a.ToDouble().CompareTo(b.ToDouble());
                case BsonType.String or BsonType.Symbol:
                    return string.CompareOrdinal(a.ToString(), b.ToString());
                case BsonType.Document: {
                    var x = a.AsBsonDocument;
                    var y = b.AsBsonDocument;
                    for (var i = 0; i < Math.Min(x.ElementCount, y.ElementCount); i++) {
                        var (ex, ey) = (x.GetElement(i), y.GetElement(i));
                        var c = Bracket(ex.Value).CompareTo(Bracket(ey.Value));
                        if (c == 0) c = string.CompareOrdinal(ex.Name, ey.Name);
                        if (c == 0) c = Compare(ex.Value, ey.Value);
                        if (c != 0) return c;
                    }
                    return x.ElementCount.CompareTo(y.ElementCount);
                }
                case BsonType.Array: {
                    var x = a.AsBsonArray;
                    var y = b.AsBsonArray;
                    for (var i = 0; i < Math.Min(x.Count, y.Count); i++) {
                        var c = Compare(x[i], y[i]);
                        if (c != 0) return c;
                    }
                    return x.Count.CompareTo(y.Count);
                }
                case BsonType.Binary: {
                    var (x, y) = (a.AsBsonBinaryData, b.AsBsonBinaryData);
                    var c = x.Bytes.Length.CompareTo(y.Bytes.Length);
                    if (c == 0) c = x.SubType.CompareTo(y.SubType);
                    return c != 0 ? c : x.Bytes.AsSpan().SequenceCompareTo(y.Bytes);
                }
                case BsonType.ObjectId: return a.AsObjectId.CompareTo(b.AsObjectId);
                case BsonType.Boolean: return a.AsBoolean.CompareTo(b.AsBoolean);
                case BsonType.DateTime: return a.AsBsonDateTime.MillisecondsSinceEpoch.CompareTo(b.AsBsonDateTime.MillisecondsSinceEpoch);
                case BsonType.Timestamp: return a.AsBsonTimestamp.Value.CompareTo(b.AsBsonTimestamp.Value);
                case BsonType.Null or BsonType.Undefined or BsonType.MinKey or BsonType.MaxKey: return 0;
                default: return string.CompareOrdinal(a.ToString(), b.ToString());
            }
        }

        public static bool Equal(BsonValue a, BsonValue b) => Compare(a, b) == 0;

        //= Paths =============================================================

        /// <summary>
        /// The values a dotted path reaches. Arrays met on the way are walked into (numeric parts
        /// index them); an array at the end is returned as it is.
        /// </summary>
        public static List<BsonValue> Collect(BsonValue root, string path)
        {
            var found = new List<BsonValue>();
            Collect(root, path.Split('.'), 0, found);
            return found;
        }

        private static void Collect(BsonValue current, string[] parts, int i, List<BsonValue> found)
        {
            if (i == parts.Length) {
                found.Add(current);
            }
            else if (current is BsonDocument document) {
                if (document.TryGetValue(parts[i], out var value))
                    Collect(value, parts, i + 1, found);
            }
            else if (current is BsonArray array) {
                if (int.TryParse(parts[i], out var index) && index >= 0 && index < array.Count)
                    Collect(array[index], parts, i + 1, found);
                foreach (var item in array)
                    if (item is BsonDocument)
                        Collect(item, parts, i, found);
            }
        }

        /// <summary>The values found plus the elements of the arrays among them.</summary>
        private static IEnumerable<BsonValue> Expand(List<BsonValue> values)
        {
            foreach (var value in values) {
                yield return value;
                if (value is BsonArray array)
                    foreach (var item in array)
                        yield return item;
            }
        }

        //= Filter ============================================================

        public static bool Matches(BsonDocument document, BsonDocument filter)
        {
            foreach (var element in filter) {
                var ok = element.Name switch {
                    "$and" => element.Value.AsBsonArray.All(v => Matches(document, v.AsBsonDocument)),
                    "$or" => element.Value.AsBsonArray.Any(v => Matches(document, v.AsBsonDocument)),
                    "$nor" => !element.Value.AsBsonArray.Any(v => Matches(document, v.AsBsonDocument)),
                    _ when element.Name.StartsWith('$') => throw new MongoError(2, "BadValue", $"the stand-in has no query operator {element.Name}"),
                    _ => MatchCondition(Collect(document, element.Name), element.Value),
                };
                if (!ok)
                    return false;
            }
            return true;
        }

        public static bool IsOperatorDocument(BsonValue value)
            => value is BsonDocument d && d.ElementCount > 0 && d.GetElement(0).Name.StartsWith('$');

        /// <summary>A field's condition: an operator document, a regular expression or a value to equal.</summary>
        private static bool MatchCondition(List<BsonValue> values, BsonValue condition)
        {
            if (condition is BsonRegularExpression)
                return MatchOperator(values, "$regex", condition, null);
            if (!IsOperatorDocument(condition))
                return MatchOperator(values, "$eq", condition, null);
            var operators = condition.AsBsonDocument;
            return operators.Where(e => e.Name != "$options").All(e => MatchOperator(values, e.Name, e.Value, operators));
        }

        private static bool MatchOperator(List<BsonValue> values, string op, BsonValue arg, BsonDocument? operators)
        {
            switch (op) {
                case "$eq": return EqualsAny(values, arg);
                case "$ne": return !EqualsAny(values, arg);
                case "$in": return arg.AsBsonArray.Any(v => v is BsonRegularExpression ? MatchOperator(values, "$regex", v, null) : EqualsAny(values, v));
                case "$nin": return !MatchOperator(values, "$in", arg, null);
                case "$gt": return Expand(values).Any(v => SameBracket(v, arg) && Compare(v, arg) > 0);
                case "$gte": return Expand(values).Any(v => SameBracket(v, arg) && Compare(v, arg) >= 0) || (arg.IsBsonNull && EqualsAny(values, arg));
                case "$lt": return Expand(values).Any(v => SameBracket(v, arg) && Compare(v, arg) < 0);
                case "$lte": return Expand(values).Any(v => SameBracket(v, arg) && Compare(v, arg) <= 0) || (arg.IsBsonNull && EqualsAny(values, arg));
                case "$exists": return values.Count > 0 == arg.ToBoolean();
                case "$not": return !MatchCondition(values, arg);
                case "$size": return values.Any(v => v is BsonArray a && a.Count == arg.ToInt32());
                case "$elemMatch": {
                    var spec = arg.AsBsonDocument;
                    var onValues = spec.All(e => e.Name.StartsWith('$') && e.Name is not ("$and" or "$or" or "$nor"));
                    return values.Any(v => v is BsonArray a && a.Any(item => onValues
                        ? MatchCondition([item], spec)
                        : item is BsonDocument d && Matches(d, spec)));
                }
                case "$regex": {
                    var regex = ToRegex(arg, operators?.GetValue("$options", "").AsString);
                    return Expand(values).Any(v => v.IsString && regex.IsMatch(v.AsString));
                }
                // Field operators outside the cases above, such as $type, $all or $mod, end here
                // and throw, while the MongoDB server serves them.
                default: throw new MongoError(2, "BadValue", $"the stand-in has no query operator {op}");
            }
        }

        /// <summary>Equality with array semantics; null also matches a missing field.</summary>
        private static bool EqualsAny(List<BsonValue> values, BsonValue arg)
            => values.Count == 0 ? arg.IsBsonNull : Expand(values).Any(v => Equal(v, arg));

        private static Regex ToRegex(BsonValue arg, string? options)
        {
            var (pattern, flags) = arg is BsonRegularExpression r ? (r.Pattern, r.Options) : (arg.AsString, "");
            if (!string.IsNullOrEmpty(options))
                flags = options;
            var regexOptions = RegexOptions.None;
            foreach (var flag in flags)
                regexOptions |= flag switch {
                    'i' => RegexOptions.IgnoreCase,
                    'm' => RegexOptions.Multiline,
                    's' => RegexOptions.Singleline,
                    'x' => RegexOptions.IgnorePatternWhitespace,
                    _ => RegexOptions.None,
                };
            // Patterns are compiled by .NET's Regex rather than the server's PCRE engine, so a
            // construct that the two dialects read differently can match differently here than on
            // the server.
            return new Regex(pattern, regexOptions);
        }

        //= Sort ==============================================================

        /// <summary>Orders documents by a sort specification such as <c>{n:1, uploadDate:-1}</c>.</summary>
        public static IEnumerable<BsonDocument> Sort(IEnumerable<BsonDocument> documents, BsonDocument spec)
            => documents.OrderBy(d => d, Comparer<BsonDocument>.Create((x, y) => {
                foreach (var key in spec) {
                    var descending = key.Value.ToDouble() < 0;
                    var c = Compare(SortKey(x, key.Name, descending), SortKey(y, key.Name, descending));
                    if (c != 0)
                        return descending ? -c : c;
                }
                return 0;
            }));

        /// <summary>An array sorts by its smallest element ascending and its largest descending; missing sorts as null.</summary>
        private static BsonValue SortKey(BsonDocument document, string path, bool descending)
        {
            var values = Expand(Collect(document, path)).Where(v => v is not BsonArray).ToList();
            if (values.Count == 0)
                return BsonNull.Value;
            var ordered = values.OrderBy(v => v, Comparer<BsonValue>.Create(Compare));
            return descending ? ordered.Last() : ordered.First();
        }

        //= Projection and expressions ========================================

        /// <summary>
        /// A find or $project projection that includes: 1/true includes, anything else is an
        /// expression such as <c>"$ic"</c> or <c>null</c>. _id is kept unless excluded.
        /// </summary>
        public static BsonDocument Project(BsonDocument document, BsonDocument spec)
        {
            static bool IsFlag(BsonValue v) => v.IsNumeric || v.IsBoolean;
            var keepId = !spec.TryGetValue("_id", out var idSpec) || !IsFlag(idSpec) || idSpec.ToBoolean();
            var projected = new BsonDocument();
            if (keepId && document.TryGetValue("_id", out var id))
                projected["_id"] = id;
            foreach (var element in spec) {
                if (element.Name == "_id" && IsFlag(element.Value))
                    continue;
                // Every numeric or boolean value outside _id includes its field, 0 and false too,
                // so an exclusion projection such as {a: 0} keeps a and drops every other field,
                // the opposite of the MongoDB server. Any other value goes through Evaluate, which
                // reads only "$field" paths and passes everything else through as a constant. So
                // an operator expression such as {$add: [...]} is copied literally, and "$$ROOT"
                // yields nothing, unlike on the server.
                var value = IsFlag(element.Value) ? GetPath(document, element.Name) : Evaluate(element.Value, document);
                if (value != null)
                    Updates.SetPath(projected, element.Name, value);
            }
            return projected;
        }

        /// <summary>
        /// Evaluates an aggregation expression: a "$a.b" field path or a constant. Null stands for a
        /// missing value.
        /// </summary>
        public static BsonValue? Evaluate(BsonValue expression, BsonDocument document)
            => expression is BsonString s && s.Value.StartsWith('$') ? GetPath(document, s.Value[1..]) : expression;

        /// <summary>A field path's value as expressions see it: through arrays it gives the array of values.</summary>
        private static BsonValue? GetPath(BsonValue current, string path)
        {
            var dot = path.IndexOf('.');
            var (head, rest) = dot < 0 ? (path, null) : (path[..dot], path[(dot + 1)..]);
            if (current is BsonDocument document)
                return !document.TryGetValue(head, out var value) ? null : rest == null ? value : GetPath(value, rest);
            if (current is BsonArray array)
                return new BsonArray(array.Select(item => GetPath(item, path)).Where(v => v != null));
            return null;
        }
    }
}
