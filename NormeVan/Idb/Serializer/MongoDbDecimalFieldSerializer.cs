/*
 * Stores decimals as BSON doubles and reads them back through Convert, so a value keeps only the
 * precision of a double: 0.1m round-trips, but a 28-digit decimal does not.
 */
using System;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson.Serialization.Serializers;

namespace NormeVan.Idb.Serializer;

[BsonSerializer(typeof(MongoDbDecimalFieldSerializer))]
public class MongoDbDecimalFieldSerializer : SerializerBase<decimal>
{
	public override decimal Deserialize(BsonDeserializationContext context, BsonDeserializationArgs args)
	{
		return Convert.ToDecimal(context.Reader.ReadDouble());
	}

	public override void Serialize(BsonSerializationContext context, BsonSerializationArgs args, decimal value)
	{
		context.Writer.WriteDouble(Convert.ToDouble(value));
	}
}
