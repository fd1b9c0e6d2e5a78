/*
 * Writes an enum as the decimal text of its numeric value, e.g. a member equal to 3 becomes "3".
 * Reading parses that text back through Enum.ToObject, and text that does not parse yields
 * default(T).
 */
using System;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Serializers;

namespace NormeVan.Idb.Serializer
{
	public class EnumStringSerializer<T> : SerializerBase<T> where T : struct, Enum
	{
		public EnumStringSerializer()
		{}

		/// <summary>
		/// The representation argument is not kept, so output is a string whatever is passed.
		/// </summary>
		public EnumStringSerializer(BsonType representation)
		{
		}
		
		public override void Serialize(BsonSerializationContext context, BsonSerializationArgs args, T value)
		{
			context.Writer.WriteString(Convert.ToInt64(value).ToString());
		}

		public override T Deserialize(BsonDeserializationContext context, BsonDeserializationArgs args)
		{
			var value = context.Reader.ReadString();
			if(!long.TryParse(value, out var parsed))
				return default;
			return (T)Enum.ToObject(typeof(T), parsed);
		}
	}
}
