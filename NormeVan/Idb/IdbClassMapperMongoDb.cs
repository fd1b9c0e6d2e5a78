/*
 * Registers MongoDB BSON class maps and serializers for entity types. InitMapping sets up the base
 * entity map, a convention that stores enums as strings, and the global serializers, all behind
 * one guard on the base entity map. MapClass records a type under its readable name and reaches
 * the generic MapMongo through reflection, which maps only the properties that carry the entity
 * attributes. ClearMapping empties the driver's class map registry so mapping can be rebuilt.
 */
using PrirerenStd.Reflection;
using PrirerenStd.SystemExt;
using PrirerenStdDatabase.Attributes;
using PrirerenStdDatabase.Entity;
using PrirerenStdDatabase.Enums;
using PrirerenStdDatabase.Interfaces;
using NormeVan.Idb.Serializer;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Conventions;
using MongoDB.Bson.Serialization.IdGenerators;
using MongoDB.Bson.Serialization.Serializers;
using System.Drawing;
using System.Reflection;

namespace NormeVan.Idb
{
    public class IdbClassMapperMongoDb : IIdbClassMapper
    {
        /// <summary>
        /// Maps each readable type name to its type and is filled by MapClass; this same dictionary
        /// instance is passed to DictionaryKeyDoubleSerializationProvider in InitMapping. A second
        /// type with a name already in use is not added.
        /// </summary>
        private readonly Dictionary<string, Type> _typesSerialization = [];

        public SerializationTarget Target => SerializationTarget.MongoDB;

        public void InitMapping()
        {
            // Repeat calls do nothing, and the serializer registrations below also run only while
            // IdbEntity has no map yet.
            if (!BsonClassMap.IsClassMapRegistered(typeof(IdbEntity)))
            {
                BsonClassMap.RegisterClassMap<IdbEntity>(map =>
                {
                    map.MapIdMember(v => v.Id);
                    // RestrictedScopeId is looked up by name through reflection and stored under
                    // element "_rs" as an ObjectId, and it is left out of the document while it
                    // holds its default value.
                    var restrictedScopeProp = typeof(IdbEntity).GetProperty("RestrictedScopeId")!;
                    map.MapMember(restrictedScopeProp).SetElementName("_rs").SetIgnoreIfDefault(true).SetSerializer(new StringSerializer(MongoDB.Bson.BsonType.ObjectId));

                    // The string Id is stored as a BSON ObjectId, and the generator fills in a new
                    // ObjectId string when an entity is inserted with an empty Id.
                    map.IdMemberMap.SetSerializer(new StringSerializer(MongoDB.Bson.BsonType.ObjectId));
                    map.IdMemberMap.SetIdGenerator(new StringObjectIdGenerator());
                });

                // An exception from any registration here stops the ones after it and is
                // discarded. This covers a second pass after ClearMapping, where registering a
                // serializer for a type that already has one throws.
                try
                {
                    var pack = new ConventionPack()
                    {
                        new EnumRepresentationConvention (MongoDB.Bson.BsonType.String)
                    };

                    // The filter accepts every type, so enum members of all classes are written as
                    // their names.
                    ConventionRegistry.Register(
                        "EnumStringConvention",
                        pack,
                        _ => true
                    );

                    BsonSerializer.RegisterSerializationProvider(new EnumAsStringSerializationProvider());
                    BsonSerializer.RegisterSerializationProvider(new ExtendedEnumSerializationProvider());
                    BsonSerializer.RegisterSerializationProvider(new DictionaryKeyDoubleSerializationProvider(_typesSerialization));
                    BsonSerializer.RegisterSerializer(typeof(decimal), new MongoDbDecimalFieldSerializer());

                    BsonSerializer.RegisterSerializer(typeof(Color), new ColorSerializer()); // Permet de corriger l'absence d'Alpha avec NewtonSoft
                    BsonSerializer.RegisterSerializer(typeof(Color?), new NullableColorSerializer());

                    // Global DateTime serializer; MapAllIdbProperties also sets it on each
                    // DateTime property, so those members keep the conversion even if this
                    // registration was skipped.
                    BsonSerializer.RegisterSerializer(typeof(DateTime), new CustomDateTimeSerializer());
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Adds the type to the name dictionary and then registers its class map. MapMongo is
        /// reached through reflection because RegisterClassMap needs the type as a generic
        /// argument. The lookup matches the private parameterless MapMongo by name, so renaming it
        /// or adding a parameterless overload changes what is invoked.
        /// </summary>
        public void MapClass(Type type)
        {
            var typeName = type.ReadableName();

            _typesSerialization.TryAdd(typeName, type);

            GetType().GetMethods(BindingFlags.NonPublic | BindingFlags.Instance).First(v => v.Name == "MapMongo" && !v.GetParameters().Any()).MakeGenericMethod(type).Invoke(this, []);
        }

        private void MapMongo<T>()
        {
            // A type that is already mapped is left alone, so MapClass can be called more than
            // once for the same type.
            if (BsonClassMap.IsClassMapRegistered(typeof(T)))
                return;


            BsonClassMap.RegisterClassMap<T>(map =>
            {
                // Stored fields that have no mapped member are skipped on read instead of raising
                // an error.
                map.SetIgnoreExtraElements(true);

                // Only a root entity with subclasses requires the discriminator and lists its
                // subclasses as known types, so a query on the root can materialize each concrete
                // subclass.
                if (typeof(T).GetDerivedTypes().Any() && IdbEntity.IsRootEntity(typeof(T)))
                {
                    // Set discriminator
                    map.SetDiscriminatorIsRequired(true);

                    foreach (var derivedType in typeof(T).GetDerivedTypes())
                    {
                        // Open generic subclasses cannot be instantiated as they stand, so they
                        // are not registered.
                        if (!derivedType.ContainsGenericParameters)
                        {
                            map.AddKnownType(derivedType);
                        }
                    }
                }

                // Every mapped class writes its readable type name as its discriminator value.
                map.SetDiscriminator(typeof(T).ReadableName());

                MapAllIdbProperties(map);
            });
        }

        /// <summary>
        /// Maps only members that carry entity attributes; the initializer never calls AutoMap, so
        /// no other property is stored. Properties inherited from intermediate base classes are
        /// skipped here because each class's own map covers what that class declares.
        /// </summary>
        internal void MapAllIdbProperties<T>(BsonClassMap<T> map)
        {
            foreach (var property in typeof(T).GetProperties().ToList())
            {
                if (property.DeclaringType != typeof(T) && property.DeclaringType != typeof(IdbEntity))
                {
                    continue;
                }

                // idb foreign key
                if (property.HasCustomAttribute(typeof(IdbForeignKeyAttribute), true))
                {
                    // Foreign keys are checked first. The cast relies on IdbForeignKeyAttribute
                    // deriving from IdbPropertyAttribute, and the attribute name becomes the
                    // element name of a value stored as an ObjectId and omitted when it holds its
                    // default.
                    var idbAttr = (IdbPropertyAttribute)property.GetCustomAttributes(typeof(IdbForeignKeyAttribute)).First();

                    map.MapMember(property).SetElementName(idbAttr.Name).SetIgnoreIfDefault(true).SetSerializer(new StringSerializer(MongoDB.Bson.BsonType.ObjectId));
                }
                // idb id ?
                else if (property.HasCustomAttribute(typeof(IdbPropertyIdAttribute), true))
                {
                    var idbAttr = (IdbPropertyIdAttribute)property.GetCustomAttributes(typeof(IdbPropertyIdAttribute)).First();
                    map.MapMember(property).SetElementName(idbAttr.Name).SetIgnoreIfDefault(true).SetSerializer(new StringSerializer(MongoDB.Bson.BsonType.ObjectId));
                }
                // idb custom prop ?
                else if (property.HasCustomAttribute(typeof(IdbPropertyAttribute), false))
                {
                    // When IsNullable reports the type as nullable, a default value is left out of
                    // the document. Otherwise the value is still written: an int of 0, for
                    // example, is stored.
                    bool isNullable = property.PropertyType.IsNullable();
                    var idbAttr = (IdbPropertyAttribute)property.GetCustomAttributes(typeof(IdbPropertyAttribute)).First();

                    // Neglict idb file like property for mongodb
                    if (!idbAttr.IsDatabaseTarget)
                    {
                        continue;
                    }

                    var bpropMap = map.MapMember(property);

                    bpropMap
                        .SetElementName(idbAttr.Name)
                        .SetIgnoreIfDefault(isNullable); // Don't store null properties

                    // Use a custom serializer if necessary
                    if (property.PropertyType == typeof(DateTime))
                    {
                        // Only properties typed exactly as DateTime get this per-member
                        // serializer; DateTime? properties use whatever is registered globally.
                        bpropMap.SetSerializer(new CustomDateTimeSerializer());
                    }

                    if (idbAttr.DefaultValue != null)
                    {
                        // The driver applies this value when the element is missing from a
                        // document being read.
                        bpropMap.SetDefaultValue(idbAttr.DefaultValue);
                    }
                }
            }
        }

        public void ClearMapping()
        {
            // Reaches the driver's private static class map dictionary through reflection and
            // throws if the field is not found. Clearing it removes every class map, including the
            // one for IdbEntity, while serializers, conventions and _typesSerialization stay as
            // they are.
            var maps = (Dictionary<Type, BsonClassMap>?)typeof(BsonClassMap)
                .GetField("__classMaps",
                        System.Reflection.BindingFlags.NonPublic |
                        System.Reflection.BindingFlags.Static)?
                .GetValue(null) ?? throw new Exception("Unable to get field '__classMaps' in class BsonClassMap");

            // clear mapping
            maps.Clear();
        }
    }
}
