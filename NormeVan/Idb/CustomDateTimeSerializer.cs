/*
 * Writes DateTime values to MongoDB through a driver DateTimeSerializer fixed to UTC, so values
 * read back have Kind Utc, and values of unspecified kind are marked as UTC before they are
 * written.
 */
using PrirerenStd.SystemExt;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Serializers;

namespace NormeVan.Idb
{
    public class CustomDateTimeSerializer : SerializerBase<DateTime>
    {
        private readonly DateTimeSerializer _dateTimeSerializer;

        public CustomDateTimeSerializer()
        {
            _dateTimeSerializer = new(DateTimeKind.Utc);
        }

        public override DateTime Deserialize(BsonDeserializationContext context, BsonDeserializationArgs args)
        {
            return _dateTimeSerializer.Deserialize(context, args);
        }

        public override void Serialize(BsonSerializationContext context, BsonSerializationArgs args, DateTime value)
        {
            // Local and Utc values go to the inner serializer unchanged; only Unspecified values
            // are relabelled first.
            if (value.Kind == DateTimeKind.Unspecified)
            {
                // Convertir DateTimeKind.Unspecified en DateTimeKind.Utc
                value = value.SetUtc();
            }

            _dateTimeSerializer.Serialize(context, args, value);
        }
    }
}
