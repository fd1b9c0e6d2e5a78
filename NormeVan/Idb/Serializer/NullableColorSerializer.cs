/*
 * Uses the same alpha-first hex format as ColorSerializer, but for Color?, with null written as
 * BSON null.
 */
using System.Drawing;
using MongoDB.Bson;
using MongoDB.Bson.IO;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Serializers;

namespace NormeVan.Idb.Serializer;

public class NullableColorSerializer : SerializerBase<Color?>
{
	public override void Serialize(BsonSerializationContext context, BsonSerializationArgs args, Color? value)
	{
		if (value == null)
		{
			context.Writer.WriteNull();
			return;
		}
		
		var str = $"#{value.Value.A:X2}{value.Value.R:X2}{value.Value.G:X2}{value.Value.B:X2}";
		
		context.Writer.WriteString(str);
	}

	public override Color? Deserialize(BsonDeserializationContext context, BsonDeserializationArgs args)
	{
		// Unlike ColorSerializer, a BSON null reads back as null rather than default(Color), so a
		// missing color stays distinct from an empty one.
		if (context.Reader.CurrentBsonType == BsonType.Null)
		{
			context.Reader.ReadNull();
			return null;
		}

		return ColorTranslator.FromHtml(context.Reader.ReadString());
	}
}
