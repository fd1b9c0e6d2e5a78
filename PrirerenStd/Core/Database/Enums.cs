namespace PrirerenStdDatabase.Enums
{
    using System;

    /// <summary>
    /// The stores a stored property is written to.
    /// </summary>
    [Flags]
    public enum SerializationTarget
    {
        /// <summary>
        /// Not written to a database: a property handled apart, such as a file.
        /// </summary>
        None = 0,

        MongoDB = 1,

        /// <summary>
        /// Every store; <see cref="Both"/> is the same value under the name some files use.
        /// </summary>
        All = MongoDB,

        Both = All,
    }

    /// <summary>
    /// The index a stored property gets; the name is part of the stored index name (e.g. "ic_Inc").
    /// </summary>
    public enum IndexType
    {
        None,

        Inc,

        Dec,
    }
}
