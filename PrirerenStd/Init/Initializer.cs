namespace PrirerenStdDatabase.Init
{
    using System;
    using System.Collections.Generic;

    using IngeliAdvancedMicroService.Factories;
    using IxteTix.Configuration;
    using PrirerenStd.Configuration;
    using PrirerenStd.Service.Rbac.Model;
    using PrirerenStdDatabase.Context;
    using PrirerenStdDatabase.Database;
    using PrirerenStdDatabase.Service.Rbac;

    /// <summary>
    /// What a program gives the initializer: its configuration storage and defaults, Docker setup, database
    /// implementation and factory, features and applications.
    /// </summary>
    public interface IInitializeParameter
    {
        StorageMode ConfigurationStorageMode { get; }

        DatabaseFactoryBase DatabaseFactory { get; }

        List<(Type feature, Type textualType)> FeaturesList { get; }

        IdbContextImplementation IdbContextImplementation { get; }

        /// <summary>
        /// Runs once configuration is loaded and before any database access.
        /// </summary>
        Action InitializeDocker { get; }

        /// <summary>
        /// The last step, once everything else is set up.
        /// </summary>
        void CheckInitialization();

        /// <summary>
        /// When true, each step is written to the console.
        /// </summary>
        bool DebugMode { get; }

        /// <summary>
        /// The program's name in its configuration storage: the folder of its files, the prefix of its variables.
        /// </summary>
        string RootEnvironmentVariable { get; }

        /// <summary>
        /// Configurations loaded, and stored with these values where none is stored yet, before anything else runs.
        /// </summary>
        List<IConfiguration> DefaultConfigurations { get; }

        IApplicationFactory ApplicationFactory { get; }

        IamFlowFactory IamFlowFactory { get; }
    }

    /// <summary>
    /// Starts a program from its parameter, each step after those it needs.
    /// </summary>
    public static class Initializer
    {
        /// <summary>
        /// Loads the configuration (from configurationPath when given, else from where the storage mode keeps the
        /// program's configuration), sets up Docker, the database and its mapping, the features and applications,
        /// then runs CheckInitialization.
        /// </summary>
        public static void Initialize(IInitializeParameter parameter, string? configurationPath = null)
        {
            void Step(string name, Action action)
            {
                if (parameter.DebugMode)
                    Console.WriteLine($"Initialize: {name}");
                action();
            }

            Step("configuration", () =>
            {
                var handler = new ConfigurationProviderDesktop(parameter.RootEnvironmentVariable, parameter.GetType().Assembly.GetName().Version?.ToString(), parameter.ConfigurationStorageMode);
                ConfigurationProvider.Instance.Initialize(handler, configurationPath ?? handler.GetConfigurationPath());
                parameter.DefaultConfigurations.ForEach(configuration => ConfigurationProvider.Instance.GetConfiguration(configuration));
            });
            Step("docker", parameter.InitializeDocker);
            Step("database", () =>
            {
                IdbContextFactory.Implementation = parameter.IdbContextImplementation;
                parameter.DatabaseFactory.MapExtendedEnum();
                parameter.DatabaseFactory.Map();
                parameter.DatabaseFactory.MapSyncEntities();
            });
            Step("features", () => parameter.FeaturesList.ForEach(pair => FeatureInitializer.Instance.AddFeature(pair.feature, pair.textualType)));
            Step("applications", parameter.ApplicationFactory.InitializeApplicationContext);
            Step("check", parameter.CheckInitialization);
        }
    }
}
