namespace PrirerenStdDatabase.Entity
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The root of stored entities. A root entity derives directly from IdbEntity or IdbRevisionEntity and has
    /// its own collection; its subtypes are stored with it.
    /// </summary>
    public class IdbEntity
    {
        public string Id { get; set; }

        /// <summary>
        /// The id of the scope that restricts access to the entity, if any.
        /// </summary>
        public string RestrictedScopeId { get; set; }

        public static bool IsRootEntity(Type type)
        {
            return type != typeof(IdbRevisionEntity) && (type.BaseType == typeof(IdbEntity) || type.BaseType == typeof(IdbRevisionEntity));
        }

        /// <summary>
        /// The root entity the type derives from (the type itself for a root).
        /// </summary>
        public static Type GetRootType(Type type)
        {
            for (Type? root = type; root != null; root = root.BaseType)
            {
                if (IsRootEntity(root))
                    return root;
            }

            throw new ArgumentException($"{type.FullName} is not an entity");
        }
    }

    /// <summary>
    /// A root entity that the project's revisioned models derive from; it adds nothing to IdbEntity.
    /// </summary>
    public class IdbRevisionEntity : IdbEntity
    {
    }

    /// <summary>
    /// A document stored inside an entity.
    /// </summary>
    public class IdbEmbedded
    {
    }

    /// <summary>
    /// A link to another entity, filled by ResolveLink from the owner's foreign key.
    /// </summary>
    public class IdbLink<T> where T : IdbEntity
    {
        public T? Value { get; private set; }

        internal void SetValue(T? value) => this.Value = value;
    }

    /// <summary>
    /// The entities that point at the owner, filled by ResolveLink.
    /// </summary>
    public class IdbCollectionLink<T> where T : IdbEntity
    {
        public List<T> Values { get; private set; } = new List<T>();

        internal void SetValues(List<T> values) => this.Values = values;
    }
}
