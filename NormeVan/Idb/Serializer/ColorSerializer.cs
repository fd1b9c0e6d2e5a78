/*
 * Stores a Color as an uppercase hex string with alpha first, e.g. opaque red (A 255, R 255, G 0,
 * B 0) becomes "#FFFF0000", and parses it back with ColorTranslator.FromHtml.
 */
using System.Drawing;
using MongoDB.Bson;
using MongoDB.Bson.IO;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Serializers;

namespace NormeVan.Idb.Serializer;

public class ColorSerializer : SerializerBase<Color>
{
	public override void Serialize(BsonSerializationContext context, BsonSerializationArgs args, Color value)
	{
		var str = $"#{value.A:X2}{value.R:X2}{value.G:X2}{value.B:X2}";
		context.Writer.WriteString(str);
	}

	public override Color Deserialize(BsonDeserializationContext context, BsonDeserializationArgs args)
	{
		// A BSON null is consumed and read back as default(Color), not as an error.
		if (context.Reader.CurrentBsonType == BsonType.Null)
		{
			context.Reader.ReadNull();
			return default;
		}

		return ColorTranslator.FromHtml(context.Reader.ReadString());
	}
}
