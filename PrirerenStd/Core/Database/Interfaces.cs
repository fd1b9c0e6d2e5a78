namespace PrirerenStdDatabase.Interfaces
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;

    using PrirerenStdDatabase.Entity;
    using PrirerenStdDatabase.Enums;
    using PrirerenStdDatabase.Mapping;

    /// <summary>
    /// A unit of work on the database: queries, inserts, updates, increments and removes of mapped entities.
    /// Property names are C# property names; the store uses their stored names.
    /// </summary>
    public interface IIdbContext : IDisposable
    {
        IQueryable<T> QueryCollection<T>() where T : IdbEntity;

        /// <summary>
        /// The entities whose property equals the value.
        /// </summary>
        IQueryable<T> FilterCollection<T>(string propertyName, object value) where T : IdbEntity;

        /// <summary>
        /// The entities whose property equals one of the values (values given as stored ids are matched too).
        /// </summary>
        IQueryable<T> FilterCollectionValueContainedInEnumerable<T>(string propertyName, IEnumerable<object> values) where T : IdbEntity;

        /// <summary>
        /// The entities of a root type that are of one of the subtypes.
        /// </summary>
        IQueryable<T> FilterSubtypes<T>(params Type[] subtypes) where T : IdbEntity;

        IEnumerable<TProperty> GetDistinctValues<T, TProperty>(string propertyName) where T : IdbEntity;

        /// <summary>
        /// Inserts the entity, giving it a new id from the generator when it has none; an id already stored
        /// throws IdbException.DuplicateKeyException.
        /// </summary>
        void Insert<T>(T entity) where T : IdbEntity;

        void InsertAll<T>(IEnumerable<T> entities) where T : IdbEntity;

        /// <summary>
        /// Writes the listed properties of the entity.
        /// </summary>
        void Update<T>(T entity, List<string> propertyNames) where T : IdbEntity;

        void Update<T>(T entity, string propertyName, object value) where T : IdbEntity;

        void Update<T>(T entity, Dictionary<string, object> values) where T : IdbEntity;

        void Update<T>(string id, string propertyName, object value) where T : IdbEntity;

        void UpdateOne<T>(Expression<Func<T, bool>> predicate, Dictionary<string, object> newValues) where T : IdbEntity;

        /// <summary>
        /// Adds the increments to the first matching entity and sets the updated values in the same write.
        /// </summary>
        void IncrementOne<T>(Expression<Func<T, bool>> predicate, Dictionary<string, object> incrementValues, Dictionary<string, object>? updatedValues = null) where T : IdbEntity;

        /// <summary>
        /// Removes the first matching entity; false when none was removed.
        /// </summary>
        bool RemoveOne<T>(Expression<Func<T, bool>> predicate) where T : IdbEntity;

        /// <summary>
        /// Fills the IdbLink and IdbCollectionLink properties named, for all the entities at once.
        /// </summary>
        void ResolveLink<T>(IEnumerable<T> entities, IEnumerable<string> propertyNames) where T : IdbEntity;

        void DropCollection<T>() where T : IdbEntity;

        void DropDatabase(IdbScope scope);

        bool IsValidId(string id);
    }

    /// <summary>
    /// Makes and converts the ids of entities.
    /// </summary>
    public interface IIdbGenerator
    {
        string GenerateNewId(Type entityType = null);

        /// <summary>
        /// The same id for the same pair on every call.
        /// </summary>
        string MakeId(int classIndex, int instanceIndex);

        /// <summary>
        /// The stored form of an id.
        /// </summary>
        object ConvertId(string stringId);

        void Clear();
    }

    /// <summary>
    /// Registers how the types of entities are stored in one kind of database.
    /// </summary>
    public interface IIdbClassMapper
    {
        SerializationTarget Target { get; }

        /// <summary>
        /// Runs once, before any class is mapped.
        /// </summary>
        void InitMapping();

        void MapClass(Type type);

        void ClearMapping();
    }
}
