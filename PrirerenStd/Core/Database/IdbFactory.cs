namespace PrirerenStdDatabase
{
    using System;

    using PrirerenStdDatabase.Mapping;

    /// <summary>
    /// Database settings known before the configuration is loaded.
    /// </summary>
    public class IdbFactory
    {
        /// <summary>
        /// The environment variable that gives the local MongoDB connection string.
        /// </summary>
        public const string LocalMongoHostVariable = "PRIREREN_MONGO_HOST";

        public static IdbFactory Instance { get; } = new IdbFactory();

        /// <summary>
        /// The MongoDB of this machine: PRIREREN_MONGO_HOST, else mongodb://127.0.0.1:27017.
        /// </summary>
        public IdbScope LocalMongoContext => new IdbScope
        {
            DatabaseHost = Environment.GetEnvironmentVariable(LocalMongoHostVariable) ?? "mongodb://127.0.0.1:27017",
            DatabaseName = "Local",
            Scope = "Local",
        };
    }
}
