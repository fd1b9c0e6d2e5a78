namespace PrirerenStdDatabase.Context
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Reflection;

    using PrirerenStd.Reflection;
    using PrirerenStdDatabase.Attributes;
    using PrirerenStdDatabase.Entity;
    using PrirerenStdDatabase.Enums;
    using PrirerenStdDatabase.Interfaces;
    using PrirerenStdDatabase.Mapping;
    using PrirerenStdDatabase.Query.Queryable;

    /// <summary>
    /// The database implementation in use: the context, class mapper and id generator types.
    /// </summary>
    public class IdbContextImplementation
    {
        private IIdbGenerator? _generator;

        public Type ClassMapperType { get; set; }

        public Type ContextType { get; set; }

        public Type GeneratorType { get; set; }

        /// <summary>
        /// One generator per implementation.
        /// </summary>
        public IIdbGenerator Generator => this._generator ??= (IIdbGenerator)Activator.CreateInstance(this.GeneratorType)!;

        public IIdbContext MakeContext()
        {
            return (IIdbContext)Activator.CreateInstance(this.ContextType)!;
        }
    }

    /// <summary>
    /// Holds the database implementation every context is made from.
    /// </summary>
    public static class IdbContextFactory
    {
        private static readonly Dictionary<Type, IIdbClassMapper> _classMappers = new Dictionary<Type, IIdbClassMapper>();

        private static IdbContextImplementation? _implementation;

        /// <summary>
        /// Setting it makes its class mapper (once per mapper type, which runs InitMapping) and maps the entities
        /// already given to IdbMapper.
        /// </summary>
        public static IdbContextImplementation Implementation
        {
            get => _implementation ?? throw new InvalidOperationException("No database implementation: set IdbContextFactory.Implementation first");
            set
            {
                _implementation = value;
                foreach (Type entityType in IdbMapper.Instance.GetMappedEntities())
                    MapClass(entityType);
            }
        }

        /// <summary>
        /// Has the class mapper map the entity type with the types stored with it: its base and derived types,
        /// and the embedded types its stored properties hold (IdbEmbedded, or any class with IdbProperty members).
        /// </summary>
        internal static void MapClass(Type entityType)
        {
            if (_implementation == null)
                return;
            lock (_classMappers)
            {
                if (!_classMappers.TryGetValue(_implementation.ClassMapperType, out IIdbClassMapper? mapper))
                {
                    mapper = (IIdbClassMapper)Activator.CreateInstance(_implementation.ClassMapperType)!;
                    mapper.InitMapping();
                    _classMappers[_implementation.ClassMapperType] = mapper;
                }

                var types = new HashSet<Type>();
                CollectStoredTypes(entityType, types);
                foreach (Type type in types.OrderBy(type => Depth(type)))
                    mapper.MapClass(type);
            }
        }

        private static void CollectStoredTypes(Type type, HashSet<Type> types)
        {
            if (type == typeof(object) || type == typeof(IdbEntity) || type == typeof(IdbRevisionEntity) || type == typeof(IdbEmbedded)
                || type.ContainsGenericParameters || !types.Add(type))
                return;
            if (type.BaseType != null)
                CollectStoredTypes(type.BaseType, types);
            foreach (Type derived in type.GetDerivedTypes())
                CollectStoredTypes(derived, types);
            foreach (PropertyInfo property in type.GetProperties().Where(property => property.IsDefined(typeof(IdbPropertyAttribute), true)))
            {
                foreach (Type stored in ContainedTypes(property.PropertyType).Where(IsEmbedded))
                    CollectStoredTypes(stored, types);
            }
        }

        private static IEnumerable<Type> ContainedTypes(Type type)
        {
            return (type.IsArray ? new[] { type.GetElementType()! } : type.GetGenericArguments()).SelectMany(ContainedTypes).Prepend(type);
        }

        private static bool IsEmbedded(Type type)
        {
            return type.IsClass && (typeof(IdbEmbedded).IsAssignableFrom(type) || type.GetProperties().Any(property => property.IsDefined(typeof(IdbPropertyAttribute), true)));
        }

        private static int Depth(Type type)
        {
            return type.BaseType == null ? 0 : Depth(type.BaseType) + 1;
        }
    }

    /// <summary>
    /// A database error.
    /// </summary>
    public class IdbException : Exception
    {
        public IdbException(string message) : base(message)
        {
        }

        /// <summary>
        /// An insert refused because an entity with the same key is already stored; carries the entity.
        /// </summary>
        public class DuplicateKeyException : IdbException
        {
            public DuplicateKeyException(IdbEntity entity) : base($"{entity.GetType().Name} {entity.Id} is already stored")
            {
                this.Entity = entity;
            }

            public IdbEntity Entity { get; }
        }
    }

    /// <summary>
    /// The base of database contexts: the public operations, written on the Internal* members and queries that
    /// each database implements.
    /// </summary>
    public abstract class IdbContextBase : IIdbContext
    {
        public abstract void Dispose();

        public abstract IQueryable<T> QueryCollection<T>() where T : IdbEntity;

        public IQueryable<T> FilterCollection<T>(string propertyName, object value) where T : IdbEntity
            => this.QueryCollection<T>().WherePropertyEquals(propertyName, value);

        public IQueryable<T> FilterCollectionValueContainedInEnumerable<T>(string propertyName, IEnumerable<object> values) where T : IdbEntity
            => this.QueryCollection<T>().WherePropertyIn(propertyName, values);

        public abstract IQueryable<T> FilterSubtypes<T>(params Type[] subtypes) where T : IdbEntity;

        public IQueryable<T> FilterSubtypes<T>(List<Type> subtypes) where T : IdbEntity
            => this.QueryCollection<T>().WhereTypeIn(subtypes);

        public abstract IEnumerable<TProperty> GetDistinctValues<T, TProperty>(string propertyName) where T : IdbEntity;

        public void Insert<T>(T entity) where T : IdbEntity
        {
            this.InternalInsert(SetNewId(entity));
        }

        public void InsertAll<T>(IEnumerable<T> entities) where T : IdbEntity
        {
            this.InternalInsertAll(entities.Select(SetNewId).ToList());
        }

        public void Update<T>(T entity, List<string> propertyNames) where T : IdbEntity
            => this.Update<T>(entity.Id, propertyNames.ToDictionary(name => name, name => typeof(T).GetProperty(name)?.GetValue(entity)!));

        public void Update<T>(T entity, string propertyName, object value) where T : IdbEntity
            => this.Update<T>(entity.Id, propertyName, value);

        public void Update<T>(T entity, Dictionary<string, object> values) where T : IdbEntity
            => this.Update<T>(entity.Id, values);

        public void Update<T>(string id, string propertyName, object value) where T : IdbEntity
            => this.Update<T>(id, new Dictionary<string, object> { { propertyName, value } });

        private void Update<T>(string id, Dictionary<string, object> values) where T : IdbEntity
            => this.InternalUpdateOne<T>(v => v.Id == id, values);

        public void UpdateOne<T>(Expression<Func<T, bool>> predicate, Dictionary<string, object> newValues) where T : IdbEntity
            => this.InternalUpdateOne(predicate, newValues);

        public void IncrementOne<T>(Expression<Func<T, bool>> predicate, Dictionary<string, object> incrementValues, Dictionary<string, object>? updatedValues = null) where T : IdbEntity
            => this.InternalIncrementOne(predicate, incrementValues, updatedValues!);

        public bool RemoveOne<T>(Expression<Func<T, bool>> predicate) where T : IdbEntity
            => this.InternalRemoveOne(predicate);

        public abstract void ResolveLink<T>(IEnumerable<T> entities, IEnumerable<string> propertyNames) where T : IdbEntity;

        /// <summary>
        /// Drops the collection, then creates its indexes again.
        /// </summary>
        public abstract void DropCollection<T>() where T : IdbEntity;

        /// <summary>
        /// Drops the scope's database, then creates the indexes of its entities again.
        /// </summary>
        public abstract void DropDatabase(IdbScope scope);

        public abstract bool IsValidId(string id);

        protected abstract void InitializeCollectionIndexes<T>() where T : IdbEntity;

        protected internal abstract void InternalInsert<T>(T entity) where T : IdbEntity;

        protected abstract void InternalInsertAll<T>(IEnumerable<T> entities) where T : IdbEntity;

        protected internal abstract bool InternalRemoveOne<T>(Expression<Func<T, bool>> predicate) where T : IdbEntity;

        protected abstract long InternalRemoveAll<T>(Expression<Func<T, bool>> predicate) where T : IdbEntity;

        protected abstract void InternalUpdateOne<T>(Expression<Func<T, bool>> predicate, Dictionary<string, object> newValues) where T : IdbEntity;

        protected abstract void InternalBulkUpdate<T>(Expression<Func<T, bool>> predicate, Dictionary<string, object> newValues) where T : IdbEntity;

        protected abstract void InternalBulkIncrement<T>(Expression<Func<T, bool>> predicate, Dictionary<string, object> incrementValues, Dictionary<string, object> updatedValue) where T : IdbEntity;

        protected abstract void InternalIncrementOne<T>(Expression<Func<T, bool>> predicate, Dictionary<string, object> incrementValues, Dictionary<string, object> updatedValue) where T : IdbEntity;

        /// <summary>
        /// The index the property asks for through its IdbProperty attribute.
        /// </summary>
        protected IndexType GetIndexType(PropertyInfo property)
        {
            return property.GetCustomAttribute<IdbPropertyAttribute>(true)?.Index ?? IndexType.None;
        }

        /// <summary>
        /// The stored name of a property: "_id" for Id, "_rs" for RestrictedScopeId, the Idb attribute's name,
        /// else the name itself (names that are no property, such as "_t", are already stored names).
        /// </summary>
        protected static string _getIdbPropertyName<T>(string propertyName)
        {
            PropertyInfo? property = typeof(T).GetProperty(propertyName);
            return property?.Name switch
            {
                null => propertyName,
                nameof(IdbEntity.Id) => "_id",
                nameof(IdbEntity.RestrictedScopeId) => "_rs",
                _ => property.GetCustomAttribute<IdbPropertyAttribute>(true)?.Name ?? property.GetCustomAttribute<IdbPropertyIdAttribute>(true)?.Name ?? propertyName,
            };
        }

        /// <summary>
        /// The value stored for a property: the id form (from the generator) for ids and foreign keys given as
        /// text, the value itself otherwise.
        /// </summary>
        protected static object _getIdbPropertyValue<T>(string propertyName, object value)
        {
            PropertyInfo? property = typeof(T).GetProperty(propertyName);
            bool isId = property != null && (property.DeclaringType == typeof(IdbEntity)
                || property.IsDefined(typeof(IdbForeignKeyAttribute), true) || property.IsDefined(typeof(IdbPropertyIdAttribute), true));
            return isId && value is string id ? IdbContextFactory.Implementation.Generator.ConvertId(id) : value;
        }

        private static T SetNewId<T>(T entity) where T : IdbEntity
        {
            if (string.IsNullOrEmpty(entity.Id))
                entity.Id = IdbContextFactory.Implementation.Generator.GenerateNewId(entity.GetType());
            return entity;
        }
    }
}
