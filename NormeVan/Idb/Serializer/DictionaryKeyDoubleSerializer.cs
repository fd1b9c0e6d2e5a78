/*
 * Stores dictionaries with numeric keys as BSON documents, because document field names must be
 * strings. The provider passes the shared discriminator map to a serializer closed over the
 * dictionary type. That serializer writes each key as invariant-culture text and turns it back
 * into the key type through ParseNumeric on read. Values whose type appears in the map go through
 * the registered BSON serializers. All other values are written as strings and, when numeric, are
 * converted back to the value type on read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using PrirerenStd.SystemExt;
using MongoDB.Bson;
using MongoDB.Bson.IO;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Serializers;

namespace NormeVan.Idb.Serializer
{
    public class DictionaryKeyDoubleSerializationProvider : BsonSerializationProviderBase
    {
        /// <summary>
        /// Only the map's values are consulted, to decide whether the dictionary's value type is
        /// written as a nested BSON value.
        /// </summary>
        private readonly Dictionary<string, Type> _typesDiscriminator;

        public DictionaryKeyDoubleSerializationProvider(Dictionary<string, Type> typesDiscriminator)
        {
            _typesDiscriminator = typesDiscriminator;
        }
        
        public override IBsonSerializer GetSerializer(Type type, IBsonSerializerRegistry serializerRegistry)
        {
            // Only a closed Dictionary<K,V> with a numeric key type is matched; returning null
            // lets the registry ask its other providers, so Dictionary<string,V> or an
            // IDictionary<int,V> property is not handled here.
            if (!type.IsGenericType || type.GetGenericTypeDefinition() != typeof(Dictionary<,>) || !type.GetGenericArguments()[0].IsNumeric())
            {
                return null;
            }

            // The serializer is closed over the whole dictionary type, e.g.
            // DictionaryKeyDoubleSerializer<Dictionary<int, double>>, so its T carries both the
            // key type and the value type.
            return (IBsonSerializer) Activator.CreateInstance(typeof(DictionaryKeyDoubleSerializer<>).MakeGenericType(type), _typesDiscriminator);
        }
    }
    
    public class DictionaryKeyDoubleSerializer<T> : SerializerBase<T>
        where T : class, IDictionary
    {
        private readonly Dictionary<string, Type> _typesDiscriminator;
        
        public DictionaryKeyDoubleSerializer(Dictionary<string, Type> typesDiscriminator)
        {
            _typesDiscriminator = typesDiscriminator;
        }

        /// <summary>
        /// Both KeyType and DictionaryValueType read T's generic arguments, which the provider
        /// guarantees are Dictionary&lt;K,V&gt;'s key and value types.
        /// </summary>
        private Type KeyType
        {
            get
            {
                return typeof(T).GetGenericArguments()[0];
            }
        }

        private static Type DictionaryValueType
        {
            get
            {
                return typeof(T).GetGenericArguments()[1];
            }
        }
        
        public override void Serialize(BsonSerializationContext context, BsonSerializationArgs args, T value)
        {
            // A null dictionary is written as BSON null, which Deserialize turns back into null.
            if (value == null)
            {
                context.Writer.WriteNull();
                return;
            }

            context.Writer.WriteStartDocument();
            foreach (DictionaryEntry entry in value)
            {
                // Each key becomes a field name, formatted with the invariant culture, which is
                // the same culture ParseNumeric uses to read it back.
                context.Writer.WriteName(entry.Key.NumericToString(CultureInfo.InvariantCulture));
                
                // The test depends only on T, not on the entry: value types listed in the
                // discriminator map are written by their registered serializer, and any other type
                // is written as a string, so a Dictionary<int, double> stores its values as BSON
                // strings, not doubles.
                if(_typesDiscriminator.ContainsValue(DictionaryValueType))
                    BsonSerializer.Serialize(context.Writer, DictionaryValueType, entry.Value);
                else
                    context.Writer.WriteString(entry.Value.NumericToString(CultureInfo.InvariantCulture));
            }
            context.Writer.WriteEndDocument();
        }

        public override T Deserialize(BsonDeserializationContext context, BsonDeserializationArgs args)
        {
            if (context.Reader.CurrentBsonType == BsonType.Null)
            {
                context.Reader.ReadNull();
                return null;
            }

            var reader = context.Reader;
            reader.ReadStartDocument();
            
            // T needs a public parameterless constructor; entries go through the IDictionary
            // indexer, so two names parsing to the same key, such as "1" and "01", keep the later
            // value instead of throwing.
            var dic = (IDictionary)Activator.CreateInstance<T>();
            
            // Each pass reads the next element's type, and EndOfDocument ends the loop with the
            // reader positioned for ReadEndDocument; an empty document yields an empty dictionary.
            while (context.Reader.State != BsonReaderState.Type || context.Reader.ReadBsonType() != BsonType.EndOfDocument)
            {
                // The name was written with the invariant culture and is parsed with it.
                string nomNumerique = reader.ReadName().NumericToString(CultureInfo.InvariantCulture);
                // Convert parses the name into KeyType, e.g. "12" becomes int 12 for a
                // Dictionary<int, V>; text that does not fit the type throws, such as "300" for a
                // byte key.
                var key = ParseNumeric(KeyType, nomNumerique);

                // This mirrors Serialize's map test, so data must be read with the same map
                // contents it was written with; otherwise ReadString meets a nested value and
                // fails.
                var value = _typesDiscriminator.ContainsValue(DictionaryValueType) ? BsonSerializer.Deserialize(reader, DictionaryValueType) : reader.ReadString();

                // A numeric value is converted through its text into the value type, so a stored
                // string "2.5" becomes double 2.5 for a Dictionary<K, double>.
                if (DictionaryValueType.IsNumeric())
                    value = ParseNumeric(DictionaryValueType, value.NumericToString(CultureInfo.InvariantCulture));

                if (dic != null)
                    dic[key] = value;
            }
            reader.ReadEndDocument();

            return (T)dic;
        }

        /// <summary>
        /// Handles exactly eleven numeric TypeCodes, from Byte to Single; any other type code
        /// reaches the default branch and throws.
        /// </summary>
        private object ParseNumeric(Type type, string value)
        {
            switch(Type.GetTypeCode(type))
            {
                case TypeCode.Byte:
                    return Convert.ToByte(value, CultureInfo.InvariantCulture);
                case TypeCode.SByte:
                    return Convert.ToSByte(value, CultureInfo.InvariantCulture);
                case TypeCode.UInt16:
                    return Convert.ToUInt16(value, CultureInfo.InvariantCulture);
                case TypeCode.UInt32:
                    return Convert.ToUInt32(value, CultureInfo.InvariantCulture);
                case TypeCode.UInt64:
                    return Convert.ToUInt64(value, CultureInfo.InvariantCulture);
                case TypeCode.Int16:
                    return Convert.ToInt16(value, CultureInfo.InvariantCulture);
                case TypeCode.Int32:
                    return Convert.ToInt32(value, CultureInfo.InvariantCulture);
                case TypeCode.Int64:
                    return Convert.ToInt64(value, CultureInfo.InvariantCulture);
                case TypeCode.Decimal:
                    return Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                case TypeCode.Double:
                    return Convert.ToDouble(value, CultureInfo.InvariantCulture);
                case TypeCode.Single:
                    return Convert.ToSingle(value, CultureInfo.InvariantCulture);
                default:
                    throw new Exception("Unable to parse not numerical type : '" + type.ReadableName() + "'");
            }
        }
    }
}
