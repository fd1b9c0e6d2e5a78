namespace PrirerenStdDatabase.Mapping
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;

    using PrirerenStd.Reflection;
    using PrirerenStd.SystemExt;
    using PrirerenStdDatabase.Context;
    using PrirerenStdDatabase.Entity;

    /// <summary>
    /// Where entities are stored: a MongoDB connection string, a database name, and the scope's name.
    /// </summary>
    public class IdbScope
    {
        public string DatabaseHost { get; set; }

        public string DatabaseName { get; set; }

        public string Scope { get; set; }
    }

    /// <summary>
    /// Maps entity types to their collections and scopes. Subtypes of a mapped root entity that are not mapped
    /// themselves are stored in their root's collection.
    /// </summary>
    public class IdbMapper
    {
        public static IdbMapper Instance { get; } = new IdbMapper();

        private readonly ConcurrentDictionary<Type, (string, IdbScope)> _entities = new ConcurrentDictionary<Type, (string, IdbScope)>();

        /// <summary>
        /// Maps the entity to a collection of the scope, and has the class mapper of the current implementation
        /// map the type (and the embedded types it stores).
        /// </summary>
        public void MapEntity(Type entityType, string collectionName, IdbScope scope)
        {
            this._entities[entityType] = (collectionName, scope);
            IdbContextFactory.MapClass(entityType);
        }

        /// <summary>
        /// The collection name and scope of the type, or of the closest mapped type it derives from.
        /// </summary>
        public (string, IdbScope) GetEntityMap(Type type)
        {
            for (Type? mapped = type; mapped != null; mapped = mapped.BaseType)
            {
                if (this._entities.TryGetValue(mapped, out var map))
                    return map;
            }

            throw new InvalidOperationException($"Entity {type.FullName} is not mapped");
        }

        /// <summary>
        /// True when the type is not mapped itself but is stored in the collection of a mapped type it derives from.
        /// </summary>
        public bool IsMappedToRoot(Type type)
        {
            return !this._entities.ContainsKey(type) && type.BaseType != null && this._entities.Keys.Any(mapped => mapped.IsAssignableFrom(type));
        }

        /// <summary>
        /// The subtypes stored in the type's collection (those not mapped to a collection of their own).
        /// </summary>
        public IEnumerable<Type> GetMappedSubtypes(Type type)
        {
            return type.GetDerivedTypes().Where(subtype => !subtype.ContainsGenericParameters && !this._entities.ContainsKey(subtype));
        }

        public IEnumerable<Type> GetMappedEntities()
        {
            return this._entities.Keys.ToList();
        }

        /// <summary>
        /// Maps a logical collection name (an entity type's name, or a collection name) to the real collection
        /// name and its scope.
        /// </summary>
        public (string, IdbScope) GetCollectionMap(string logicalName)
        {
            foreach (var entity in this._entities)
            {
                if (entity.Key.ReadableName() == logicalName || entity.Value.Item1 == logicalName)
                    return entity.Value;
            }

            throw new InvalidOperationException($"No collection is mapped for '{logicalName}'");
        }
    }
}
