/*
 * Stores, queries, updates and deletes mapped entities in MongoDB collections for the shared
 * context base class. Each operation resolves its collection through the mapper: the mapper gives
 * the collection name and the scope, and the scope gives the host and database name. A new
 * MongoClient is built for every lookup, so the context keeps no connection state between calls.
 * Updates and increments turn name-to-value dictionaries into driver update definitions, and any
 * property value that is not null goes through reflection so it keeps its declared type. Link
 * resolution and index creation also use reflection to call private generic helpers with types
 * known only at run time.
 */
using PrirerenStd.SystemExt;
using PrirerenStdDatabase.Attributes;
using PrirerenStdDatabase.Context;
using PrirerenStdDatabase.Entity;
using PrirerenStdDatabase.Enums;
using PrirerenStdDatabase.Interfaces;
using PrirerenStdDatabase.Mapping;
using PrirerenStdDatabase.Query.Queryable;
using MongoDB.Driver;
using System.Linq.Expressions;
using System.Reflection;

namespace NormeVan.Idb
{
    /// <summary>
    /// Holds no fields, and every collection handle is rebuilt on demand, so instances carry no
    /// per-call state.
    /// </summary>
    public class IdbContextMongoDb : IdbContextBase
    {
        //= Dispose ===========================================================
        public override void Dispose() { }

        //= Connection ========================================================

        public IMongoDatabase GetConnection<T>() where T : IdbEntity
        {
            // The entity map is a pair: Item1 is the collection name and Item2 is the scope that
            // names the host and the database.
            var scope = IdbMapper.Instance.GetEntityMap(typeof(T)).Item2;
            return this.GetConnection(scope);
        }

        public IMongoDatabase GetConnection(IdbScope scope)
        {
            var client = this.GetClient(scope);
            return client.GetDatabase(scope.DatabaseName);
        }

        public MongoClient GetClient(IdbScope scope)
        {
            // Builds a fresh client from the scope's host string on every call, so callers never
            // share or reuse one.
            return new MongoClient(scope.DatabaseHost);
        }

        //= Request ===========================================================

        public override IQueryable<T> QueryCollection<T>()
        {
            // Uses the type's own collection when the type is a root entity or is not stored under
            // a root; the only case left is a derived type kept inside its root's collection.
            if (IdbEntity.IsRootEntity(typeof(T)) || !IdbMapper.Instance.IsMappedToRoot(typeof(T))) {
                return this.GetCollection<T>().AsQueryable();
            }

            var rootType = IdbEntity.GetRootType(typeof(T));
            // Finds the parameterless generic QueryCollection by reflection and closes it over the
            // root type, because that type is only known at run time; the recursive call then
            // takes the first branch.
            var rootQuery = GetType().GetMethods().First(v => v.Name == nameof(QueryCollection) && v.ContainsGenericParameters && !v.GetParameters().Any())
                .MakeGenericMethod(rootType)
                .Invoke(this, Array.Empty<object>()) as IQueryable<IdbEntity>;

            // The as-cast gives null when the root query cannot be seen as IQueryable<IdbEntity>,
            // and that null is passed on to the caller.
            if (rootQuery == null)
                return null;

            // Narrows the root collection's documents to those of type T. For example, querying a
            // subtype stored in its root's collection returns only that subtype's documents.
            return rootQuery.AsQueryable().OfType<T>();
        } 

        public IMongoCollection<T> GetCollection<T>() where T : IdbEntity
        {
            var map = IdbMapper.Instance.GetEntityMap(typeof(T));
            var connection = this.GetConnection(map.Item2);
            return connection.GetCollection<T>(map.Item1);
        }

        public override IQueryable<T> FilterSubtypes<T>(params Type[] subtypes)
            => this.FilterSubtypes<T>(subtypes.ToList());

        private const string _typeFieldStr = "_t";

        private FilterDefinition<T> AddSubtypesFilter<T>(Type type, FilterDefinition<T> filter) where T : IdbEntity
        {
            foreach (var entryType in IdbMapper.Instance.GetMappedSubtypes(type)) {
                filter |= _makeFilter<T>(new Dictionary<string, object> {
                    { _typeFieldStr, entryType.ReadableName() }
                });
            }

            return filter;
        }

        public override IEnumerable<TProperty> GetDistinctValues<T, TProperty>(string propertyName)
        {
            // Only public instance properties declared on or inherited by T are found here; a name
            // that does not match throws before any query runs.
            var objProperty = typeof(T).GetProperty(propertyName);
            if (objProperty == null) {
                throw new Exception($"Property {propertyName} not found in type {typeof(T).ReadableName()}");
            }

            // Needs an exact type match, so a nullable property such as int? with TProperty int
            // throws instead of converting.
            if (objProperty.PropertyType != typeof(TProperty)) {
                throw new Exception($"{nameof(TProperty)} in method {nameof(GetDistinctValues)} must be the same type as the filtered property ({objProperty.Name})");
            }

            // Runs a distinct on the field with an empty filter, so it covers every document in
            // the collection, and loads the values into a list.
            return this.GetCollection<T>()
                .Distinct<TProperty>(propertyName, FilterDefinition<T>.Empty)
                .ToList();
        }

        //= Insert ============================================================

        protected internal override void InternalInsert<T>(T entity)
        {
            try {
                this.GetCollection<T>().InsertOne(entity);
            }
            catch (MongoWriteException ex) {
                // 11000 is MongoDB's duplicate-key error code; it becomes the library's
                // DuplicateKeyException carrying the entity, and every other write error is
                // rethrown unchanged.
                if (ex.WriteError.Code == 11000) {
                    throw new PrirerenStdDatabase.Context.IdbException.DuplicateKeyException(entity);
                }
                throw;
            }
        }

        protected override void InternalInsertAll<T>(IEnumerable<T> entities)
        {
            // Returns at once on an empty sequence, so no request is sent with nothing to insert.
            if (!entities.Any())
                return;

            this.GetCollection<T>().InsertMany(entities);
        }

        //= Remove ============================================================

        protected internal override bool InternalRemoveOne<T>(Expression<Func<T, bool>> predicate)
        {
            var response = this.GetCollection<T>().DeleteOne(predicate);

            // Reports success only for an acknowledged delete that removed at least one document;
            // with an unacknowledged write concern it returns false even if a deletion happened.
            return response.IsAcknowledged
                && response.DeletedCount > 0L;
        }

        protected override long InternalRemoveAll<T>(Expression<Func<T, bool>> predicate)
        {
            var response = this.GetCollection<T>().DeleteMany(predicate);
            // DeletedCount may only be read on an acknowledged result, so an unacknowledged delete
            // reports 0.
            if (!response.IsAcknowledged) {
                return 0L;
            }

            return response.DeletedCount;
        }

        //= Update ============================================================
        protected override void InternalUpdateOne<T>(Expression<Func<T, bool>> predicate, Dictionary<string, Object> newValues)
        {
            // Changes at most the first document that matches the predicate; the dictionary keys
            // are property names on T.
            this.GetCollection<T>().UpdateOne(predicate, _makeUpdateRequest<T>(newValues));
        }
        private static FilterDefinition<T> _makeFilter<T>(Dictionary<string, Object> filterDictionary) where T : IdbEntity
        {
            FilterDefinition<T>? filter = null;
            foreach (var filterValue in filterDictionary)
            {
                filter = filter == null ?
                    Builders<T>.Filter.Eq(_getIdbPropertyName<T>(filterValue.Key), _getIdbPropertyValue<T>(filterValue.Key, filterValue.Value))
                    : Builders<T>.Filter.And(filter, Builders<T>.Filter.Eq(_getIdbPropertyName<T>(filterValue.Key), _getIdbPropertyValue<T>(filterValue.Key, filterValue.Value)));
            }

            return filter;
        }

        private static FilterDefinition<T> _makeBetweenFilter<T>(string propertyName, Object lowerValue, Object upperValue, params (string, Object)[] propertyValuePairs) where T : IdbEntity
        {
            var filter = Builders<T>.Filter.Gte(_getIdbPropertyName<T>(propertyName), _getIdbPropertyValue<T>(propertyName, lowerValue));
            filter = Builders<T>.Filter.And(filter, Builders<T>.Filter.Lte(_getIdbPropertyName<T>(propertyName), _getIdbPropertyValue<T>(propertyName, upperValue)));

            // Add additional filters to the list of filters
            foreach (var propertyValuePair in propertyValuePairs) {
                filter = Builders<T>.Filter.And(filter, Builders<T>.Filter.Eq(_getIdbPropertyName<T>(propertyValuePair.Item1), _getIdbPropertyValue<T>(propertyValuePair.Item1, propertyValuePair.Item2)));
            }

            return filter;
        }

        /// <summary>
        /// Combines one Set per dictionary entry into a single update definition and returns null
        /// for an empty dictionary.
        /// </summary>
        private static UpdateDefinition<T>? _makeUpdateRequest<T>(Dictionary<string, Object> updateDictionary) where T : IdbEntity
        {
            UpdateDefinition<T>? updateDefinition = null;
            foreach (var updateValue in updateDictionary) {

                // Each key must be a public property of T, and an unknown key throws before any
                // update is sent.
                var propertyInfo = typeof(T).GetProperty(updateValue.Key);
                if (propertyInfo == null) {
                    throw new Exception($"Property '{updateValue.Key}' not found in class '{typeof(T).FullName}'");
                }

                // A null value cannot give a run-time type, so it is set directly, under the
                // mapped field name, without the typed path below.
                if (updateValue.Value == null) {
                    updateDefinition = updateDefinition == null ?
                        Builders<T>.Update.Set(_getIdbPropertyName<T>(updateValue.Key), updateValue.Value)
                        : Builders<T>.Update.Combine(updateDefinition, Builders<T>.Update.Set(_getIdbPropertyName<T>(updateValue.Key), updateValue.Value));
                }
                else if (Attribute.IsDefined(propertyInfo, typeof(IdbForeignKeyAttribute))) {
                    // Foreign-key values are turned into their string form, converted by the
                    // factory's id generator, and then stored as the converted id rather than as
                    // the raw value.
                    var convertedId = IdbContextFactory.Implementation.Generator.ConvertId(updateValue.Value.ToString()!);
                     updateDefinition = updateDefinition == null ?
                           Builders<T>.Update.Set(_getIdbPropertyName<T>(updateValue.Key), convertedId)
                           : Builders<T>.Update.Combine(updateDefinition, Builders<T>.Update.Set(_getIdbPropertyName<T>(updateValue.Key), convertedId));
                }
                else {
                    var type = propertyInfo.PropertyType;

                    // Picks the Set overload whose first parameter has two generic arguments,
                    // which is FieldDefinition<TDocument, TField>; the expression overload's first
                    // parameter has only one (its Func). This lets the value be passed with the
                    // property's declared type instead of as object.
                    var setMethodInfo = typeof(UpdateDefinitionBuilder<T>)
                        .GetMethods(BindingFlags.Public | BindingFlags.Instance)
                        .FirstOrDefault(v => v.Name == nameof(UpdateDefinitionBuilder<T>.Set) && v.GetParameters()[0].ParameterType.GetGenericArguments().Length == 2);

                    if(setMethodInfo == null) {
                        throw new Exception($"Unable to find '{nameof(UpdateDefinitionBuilder<T>.Set)}' method in {typeof(UpdateDefinitionBuilder<T>).ReadableName()} type.\n" +
                            $"This may be caused by a MongoDB driver update. -_-");
                    }

                    // Closes Set over the property's declared type; for example, an int property
                    // calls Set<int>, so the value is written as an int field.
                    var finalMethodInfo = setMethodInfo.MakeGenericMethod(type);

                    var fieldName = _getIdbPropertyName<T>(updateValue.Key);
                    // Builds a StringFieldDefinition<T, TField> for the mapped field name, with a
                    // null serializer argument, to match the Set overload chosen above.
                    var fieldDefinition = Activator.CreateInstance(
                        typeof(StringFieldDefinition<,>).MakeGenericType(typeof(T), type),
                        fieldName,
                        null
                        );
                    // The boxed value is passed through Invoke, so its run-time type must be
                    // assignable to the property type or Invoke throws.
                    var setDefinition = (UpdateDefinition<T>)finalMethodInfo.Invoke(Builders<T>.Update, [fieldDefinition, updateValue.Value]);
                    updateDefinition = updateDefinition == null ? setDefinition : Builders<T>.Update.Combine(updateDefinition, setDefinition);
                }
            }

            return updateDefinition;
        }

        private static UpdateDefinition<T>? _makeIncrementRequest<T>(Dictionary<string, Object> incrementDictionary, Dictionary<string, Object>? updateDictionary) where T : IdbEntity
        {
            // Starts from the Set definition built for the plain updates when that dictionary is
            // given, so sets and increments go out in one request.
            UpdateDefinition<T> updateDefinition = updateDictionary != null ? _makeUpdateRequest<T>(updateDictionary) : null;

            foreach (var incrementValue in incrementDictionary) {
                // An increment key that is not a property of T throws before anything is sent.
                if (typeof(T).GetProperty(incrementValue.Key) == null) {
                    throw new Exception($"Property '{incrementValue.Key}' not found in class '{typeof(T).FullName}'");
                }

                foreach (var incrementCurrentValue in incrementDictionary) {

                    Object difference = incrementCurrentValue.Value;

                    // Decimal is refused whether the property is declared as decimal or the
                    // increment value itself is a decimal.
                    if (typeof(T).GetProperty(incrementCurrentValue.Key)?.PropertyType == typeof(decimal) || difference is decimal) {
                        throw new Exception("Unable to increment or update a value type of decimal");
                    }

                    // Chains the Inc onto the definition built so far, or starts a new one when
                    // there are no plain updates.
                    updateDefinition = updateDefinition == null ?
                        Builders<T>.Update.Inc(_getIdbPropertyName<T>(incrementCurrentValue.Key), difference)
                        : updateDefinition.Inc(_getIdbPropertyName<T>(incrementCurrentValue.Key), difference);
                }
            }

            return updateDefinition;
        }

        protected override void InternalBulkUpdate<T>(Expression<Func<T, bool>> predicate, Dictionary<string, Object> newValues)
            => this.GetCollection<T>().UpdateMany(predicate, _makeUpdateRequest<T>(newValues));

        protected override void InternalBulkIncrement<T>(Expression<Func<T, bool>> predicate, Dictionary<string, Object> incrementValues, Dictionary<string, Object> updatedValue)
            => this.GetCollection<T>().UpdateMany(predicate, _makeIncrementRequest<T>(incrementValues, updatedValue));

        //= Link ==============================================================

        public override void ResolveLink<T>(IEnumerable<T> entities, IEnumerable<string> propertyNames)
        {
            var entityType = typeof(T);
            // Materialises the entities once, so every property name is resolved against the same
            // list and the source is not enumerated again.
            var entitiesList = entities.ToList();

            foreach (var propertyName in propertyNames) {
                var propertyInfo = entityType.GetProperty(propertyName);
                if (propertyInfo == null) {
                    throw new Exception($"Property '{propertyName}' not found in class '{entityType.FullName}'");
                }

                // The link property's type must be generic; its first type argument is the linked
                // entity type, for example User in IdbLink<User>.
                var linkType = propertyInfo.PropertyType.GenericTypeArguments[0];
                if (propertyInfo.HasCustomAttribute(typeof(IdbLinkAttribute), true)) {
                    var idbLink = propertyInfo.GetCustomAttribute<IdbLinkAttribute>();
                    if (idbLink == null) {
                        throw new Exception($"Unable to get '{nameof(IdbLinkAttribute)}' from property '{propertyInfo.Name}' in class '{entityType.FullName}'");
                    }

                    // For a simple link, the foreign-key property named by the attribute belongs
                    // to the owning entity type T.
                    var idProperty = entityType.GetProperty(idbLink.PropertyName);
                    if (idProperty == null) {
                        throw new Exception($"Property '{idbLink.PropertyName}' not found in class '{entityType.FullName}'");
                    }

                    // ResolveSimpleLink is private and generic, so it is found with NonPublic
                    // flags and closed over the owner and linked types before it is invoked.
                    var resolveSimpleLinkMethod = this.GetType()
                        .GetMethod(
                            nameof(this.ResolveSimpleLink),
                            BindingFlags.Instance | BindingFlags.NonPublic
                        )?.MakeGenericMethod(entityType, linkType);

                    if (resolveSimpleLinkMethod == null) {
                        throw new Exception("Method 'ResolveSimpleLink' not found in class 'IdbContextMongoDb'");
                    }

                    resolveSimpleLinkMethod.Invoke(this, [entitiesList, propertyInfo, idProperty]);
                }
                else if (propertyInfo.HasCustomAttribute(typeof(IdbCollectionLinkAttribute), true)) {
                    var idbCollectionLink = propertyInfo.GetCustomAttribute<IdbCollectionLinkAttribute>();
                    if (idbCollectionLink == null) {
                        throw new Exception($"Unable to get '{nameof(IdbCollectionLinkAttribute)}' from property '{propertyInfo.Name}' in class '{entityType.FullName}'");
                    }

                    // For a collection link, the foreign-key property belongs to the linked type,
                    // because each child holds its parent's id.
                    var idProperty = linkType.GetProperty(idbCollectionLink.PropertyName);
                    if (idProperty == null) {
                        throw new Exception($"Property '{idbCollectionLink.PropertyName}' not found in class '{entityType.FullName}'");
                    }

                    var resolveCollectionLinkMethod = this.GetType()
                        .GetMethod(
                            nameof(this.ResolveCollectionLink),
                            BindingFlags.Instance | BindingFlags.NonPublic
                        )?.MakeGenericMethod(entityType, linkType);

                    if (resolveCollectionLinkMethod == null) {
                        throw new Exception("Method 'ResolveCollectionLink' not found in class 'IdbContextMongoDb'");
                    }

                    resolveCollectionLinkMethod.Invoke(this, [entitiesList, propertyInfo, idProperty]);
                }
                else {
                    // A property that has neither link attribute cannot be resolved, and it stops
                    // the whole call.
                    throw new Exception($"Cannot resolve link on property '{propertyName}' : this property has no attribute '{nameof(IdbLinkAttribute)}' or '{nameof(IdbCollectionLinkAttribute)}'");
                }
            }
        }

        //= Drop ==============================================================

        public override void DropCollection<T>()
        {
            var collection = this.GetCollection<T>();
            var db = this.GetConnection<T>();

            // Drops the collection by the name the mapper gives, then builds the declared indexes
            // again, so the next use finds them in place.
            db.DropCollection(collection.CollectionNamespace.CollectionName);

            this.InitializeCollectionIndexes<T>();
        }

        public override void DropDatabase(IdbScope scope)
        {
            var client = this.GetClient(scope);
            // After the database is dropped, indexes are rebuilt for every mapped entity whose
            // scope value equals the given scope.
            client.DropDatabase(scope.DatabaseName);

            // InitializeCollectionIndexes is protected, so NonPublic flags are needed, and it is
            // closed over each entity type in turn.
            var createMethod = this.GetType().GetMethod(nameof(this.InitializeCollectionIndexes), BindingFlags.Instance | BindingFlags.NonPublic);
            
            if (createMethod == null) {
                throw new Exception("Method not found InitializeCollectionIndexes");
            }

            var entityTypes = IdbMapper.Instance.GetMappedEntities().Where(v => IdbMapper.Instance.GetEntityMap(v).Item2.Scope == scope.Scope).ToList();
            foreach (var entityType in entityTypes) {
                createMethod.MakeGenericMethod(entityType).Invoke(this, null);
            }
        }

        protected override void InitializeCollectionIndexes<T>()
        {
            // Collects each property with an index type other than None, paired with its
            // IdbPropertyAttribute, whose Name is the stored field name being indexed.
            var indexedProperties = typeof(T).GetProperties()
                .Where(v => this.GetIndexType(v) != IndexType.None)
                .Select(v => (v.GetCustomAttribute(typeof(IdbPropertyAttribute)) as IdbPropertyAttribute, this.GetIndexType(v)))
                .ToList();

            var collection = this.GetCollection<T>();

            foreach (var (propertyAttribute, indexType) in indexedProperties) {
                var propertyName = propertyAttribute.Name;
                IndexKeysDefinition<T>? indexKeys = null!;

                // Inc maps to an ascending key and Dec to a descending one; any other index type
                // leaves the keys null and throws below.
                if (indexType == IndexType.Inc) {
                    indexKeys = Builders<T>.IndexKeys.Ascending(propertyName);
                }
                else if (indexType == IndexType.Dec) {
                    indexKeys = Builders<T>.IndexKeys.Descending(propertyName);
                }

                if (indexKeys == null) {
                    throw new Exception($"Type of index not handled : {propertyName} {indexType}");
                }

                var indexManager = collection.Indexes;
                // The index name joins the field name and the index type; for example, field email
                // with Inc gives email_Inc.
                var index = new CreateIndexModel<T>(indexKeys, new CreateIndexOptions {
                    Name = $"{propertyName}_{indexType}",
                    Background = true,
                });

                indexManager.CreateOne(index);
            }
        }

        public void RemoveCollectionIndexes<T>() where T : IdbEntity
        {
            var collection = this.GetCollection<T>();

            // Drops every index the driver allows to be dropped; InitializeCollectionIndexes is
            // the call that builds them again.
            collection.Indexes.DropAll();
        }

        //= Utils =============================================================

        private void ResolveSimpleLink<T, TLinked>(List<T> entities, PropertyInfo linkProperty, PropertyInfo foreignKeyProperty)
            where T : IdbEntity
            where TLinked : IdbEntity
        {
            // Removes duplicate foreign-key values so one query fetches each linked entity once;
            // for example, keys a, a and b give two ids.
            var entitiesId = entities.Select(foreignKeyProperty.GetValue).Distinct().ToArray();

            // SetValue is looked up on the link property's runtime type as a non-public instance
            // method and receives the resolved entity.
            var setMethod = linkProperty.PropertyType.GetMethod("SetValue", BindingFlags.Instance | BindingFlags.NonPublic);
            if (setMethod == null) {
                throw new Exception($"Unable to find method 'SetValue' in type '{typeof(IdbLink<>).FullName}'");
            }

            // Queries through a separate context made by the factory and disposes it when the
            // method ends.
            using var dbContext = IdbContextFactory.Implementation.MakeContext();

            var linkedEntities = dbContext
                .QueryCollection<TLinked>()
                .Where(v => entitiesId.Contains((object)v.Id))
                .ToList();

            foreach (var entity in entities) {
                // The foreign key must be a string, because it is compared with the linked
                // entity's Id; an entity with no match gets null.
                var id = (string)foreignKeyProperty.GetValue(entity)!;

                var linkedEntity = linkedEntities.FirstOrDefault(v => v.Id == id);

                var linkValue = linkProperty.GetValue(entity);
                setMethod.Invoke(linkValue, [linkedEntity]);
            }
        }

        private void ResolveCollectionLink<T, TLinked>(List<T> entities, PropertyInfo linkProperty, PropertyInfo foreignKeyProperty)
            where T : IdbEntity
            where TLinked : IdbEntity
        {
            // Converts each owner's Id with the id generator so it matches the form stored in the
            // children's foreign-key field.
            var entitiesId = entities
                .Select(v => IdbContextFactory.Implementation.Generator.ConvertId(v.Id))
                .ToArray();

            var setMethod = linkProperty.PropertyType.GetMethod("SetValues", BindingFlags.Instance | BindingFlags.NonPublic);
            if (setMethod == null) {
                throw new Exception($"Unable to find method 'SetValues' in type '{typeof(IdbCollectionLink<>).FullName}'");
            }

            using var dbContext = IdbContextFactory.Implementation.MakeContext();

            // Fetches every child whose foreign-key value is among the converted owner ids, in one
            // query through a fresh context.
            var linkedEntities = dbContext
                .FilterCollectionValueContainedInEnumerable<TLinked>(foreignKeyProperty.Name, entitiesId)
                .ToList();

            foreach (var entity in entities) {
                // Groups the children in memory by comparing each child's foreign-key string with
                // the owner's Id; an owner with no children gets an empty list.
                var linkedEntitiesTyped = linkedEntities
                    .Where(v => (string)foreignKeyProperty.GetValue(v) == entity.Id)
                    .ToList();

                var linkValue = linkProperty.GetValue(entity);
                setMethod.Invoke(linkValue, [linkedEntitiesTyped]);
            }
        }

        protected override void InternalIncrementOne<T>(Expression<Func<T, bool>> predicate, Dictionary<string, Object> incrementValues, Dictionary<string, Object> updatedValue)
            => this.GetCollection<T>().UpdateOne(predicate, _makeIncrementRequest<T>(incrementValues, updatedValue));

        public override bool IsValidId(string id)
        {
            // Accepts any non-empty string made only of hexadecimal digits, in either case and of
            // any length. For example, a1F returns true, while an empty string or g1 returns
            // false.
            if (!String.IsNullOrEmpty(id) && id.All(charId => (charId >= '0' && charId <= '9') || (charId >= 'a' && charId <= 'f') || (charId >= 'A' && charId <= 'F')))
                return true;
            return false;
        }
    }
}
