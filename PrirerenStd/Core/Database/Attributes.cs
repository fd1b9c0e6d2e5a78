namespace PrirerenStdDatabase.Attributes
{
    using System;

    using PrirerenStdDatabase.Enums;

    /// <summary>
    /// Stores a property under a short name; Index asks for an index on it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IdbPropertyAttribute : Attribute
    {
        public IdbPropertyAttribute(string name, SerializationTarget target = SerializationTarget.All)
        {
            this.Name = name;
            this.Target = target;
        }

        public string Name { get; }

        public SerializationTarget Target { get; }

        /// <summary>
        /// False for a property kept out of the database (no database target).
        /// </summary>
        public bool IsDatabaseTarget => (this.Target & SerializationTarget.MongoDB) != 0;

        /// <summary>
        /// The value a document without this field reads as.
        /// </summary>
        public object? DefaultValue { get; set; }

        public IndexType Index { get; set; }
    }

    /// <summary>
    /// A property holding the id of another entity, stored in the id form.
    /// </summary>
    public class IdbForeignKeyAttribute : IdbPropertyAttribute
    {
        public IdbForeignKeyAttribute(string name) : base(name)
        {
        }
    }

    /// <summary>
    /// A property holding an id that is not a link, stored in the id form.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IdbPropertyIdAttribute : Attribute
    {
        public IdbPropertyIdAttribute(string name)
        {
            this.Name = name;
        }

        public string Name { get; }
    }

    /// <summary>
    /// On an IdbLink property: PropertyName is the foreign key property of the owner.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IdbLinkAttribute : Attribute
    {
        public IdbLinkAttribute(string propertyName)
        {
            this.PropertyName = propertyName;
        }

        public string PropertyName { get; }
    }

    /// <summary>
    /// On an IdbCollectionLink property: PropertyName is the foreign key property of the linked type that holds
    /// the owner's id.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IdbCollectionLinkAttribute : Attribute
    {
        public IdbCollectionLinkAttribute(string propertyName)
        {
            this.PropertyName = propertyName;
        }

        public string PropertyName { get; }
    }
}
