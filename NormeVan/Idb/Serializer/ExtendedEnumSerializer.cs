/*
 * Serializes ExtendedEnum subtypes by their integer EnumValue; the provider claims every type
 * assignable to ExtendedEnum. When ExtendedEnumMapper has a serialization type name, the value is
 * wrapped as a document with _t (the name) and v (the number) so the concrete type can be
 * recovered; otherwise a bare Int32 is stored. Reading resolves the instance through
 * ExtendedEnumConverter.GetValue from the type and the number.
 */
using System;
using PrirerenStd.Mapping;
using PrirerenStd.SystemExt.Utils;
using PrirerenStdDatabase.Mapping;
using MongoDB.Bson;
using MongoDB.Bson.IO;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Serializers;

namespace NormeVan.Idb.Serializer;

public class ExtendedEnumSerializationProvider : BsonSerializationProviderBase
{
	public override IBsonSerializer GetSerializer(Type type, IBsonSerializerRegistry serializerRegistry)
	{
		if (!typeof(ExtendedEnum).IsAssignableFrom(type))
			return null;

		return (IBsonSerializer) Activator.CreateInstance(typeof(ExtendedEnumSerializer<>).MakeGenericType(type));
	}
}

public class ExtendedEnumSerializer<T> : SerializerBase<T> where T : ExtendedEnum
{
	public override void Serialize(BsonSerializationContext context, BsonSerializationArgs args, T value)
	{
		if (value == null)
		{
			context.Writer.WriteNull();
			return;
		}

		string typeName = ExtendedEnumMapper.Instance.GetSerializationTypeName(value.GetType());

		if(typeName == null)
			context.Writer.WriteInt32(value.EnumValue);
		else
		{
			context.Writer.WriteStartDocument();
			context.Writer.WriteName("_t");
			context.Writer.WriteString(typeName);
			context.Writer.WriteName("v");
			context.Writer.WriteInt32(value.EnumValue);
			context.Writer.WriteEndDocument();
		}
	}

	public override T Deserialize(BsonDeserializationContext context, BsonDeserializationArgs args)
	{
		if (context.Reader.CurrentBsonType == BsonType.Null)
		{
			context.Reader.ReadNull();
			return null;
		}
		
		// The read shape is chosen from T, while Serialize chooses from the value's runtime type,
		// so stored data round-trips when both give the same answer about a type name.
		if (ExtendedEnumMapper.Instance.GetSerializationTypeName(typeof(T)) != null)
		{
			context.Reader.ReadStartDocument();
			// ReadString("_t") and ReadInt32("v") check each field's name, so the fields must come
			// in the order Serialize writes them.
			var typeName = context.Reader.ReadString("_t");
			var type = ExtendedEnumMapper.Instance.GetTypeFromName(typeName);
			var enumValue = context.Reader.ReadInt32("v");
			context.Reader.ReadEndDocument();
			return (T) ExtendedEnumConverter.GetValue(type, enumValue);
		}
		else
		{
			var enumValue = context.Reader.ReadInt32();
			return (T) ExtendedEnumConverter.GetValue(ValueType, enumValue);
		}
	}
}
