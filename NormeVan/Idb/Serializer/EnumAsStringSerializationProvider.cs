/*
 * For any enum type, builds EnumStringSerializer<T> through its constructor that takes a BsonType,
 * passing String. Non-enum types, or a missing constructor, return null so the registry asks other
 * providers.
 */
using System;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Serializers;

namespace NormeVan.Idb.Serializer;

public class EnumAsStringSerializationProvider : BsonSerializationProviderBase
{
	public override IBsonSerializer GetSerializer(Type type, IBsonSerializerRegistry serializerRegistry)
	{
		if (!type.IsEnum)
			return null;

		var constructor = typeof(EnumStringSerializer<>).MakeGenericType(type).GetConstructor(new[] { typeof(BsonType) });
		if (constructor == null)
			return null;

		return (IBsonSerializer) constructor.Invoke(new object[] { BsonType.String });
	}
}
