/*
 * Supplies the startup settings that the initializer reads: file-based configuration storage, the
 * Fuota database factory, the Mongo context implementation, the feature-to-text pairs, the default
 * configurations and the application factory. InitializeDocker acts only when the configured
 * database host equals the local Mongo host. In that case it resets an exited default MongoDb
 * container, restarts a running one, and leaves the container as it is in any other state.
 */
using FuotaPlatformEngine.Configuration;
using FuotaPlatformEngine.Database;
using FuotaPlatformEngine.Features;
using IngeliAdvancedMicroService.Factories;
using PrirerenStd.Configuration;
using PrirerenStd.Docker;
using PrirerenStd.I18nText;
using PrirerenStd.Service.Rbac.Model;
using PrirerenStdDatabase;
using PrirerenStdDatabase.Context;
using PrirerenStdDatabase.Database;
using PrirerenStdDatabase.Init;
using NormeVan.Idb;
using IxteTix.Configuration;
using IxteTix.Docker;

namespace FuotaPlatformEngine.Init;

public class FuotaInitializeParameter : IInitializeParameter
{
    public StorageMode ConfigurationStorageMode => StorageMode.File;
    public DatabaseFactoryBase DatabaseFactory { get; set; } = new FuotaDatabaseFactory();
    /// <summary>
    /// The default is the static list itself, so both properties refer to one list object until
    /// either one is reassigned. The static initializer runs before any instance is built, so this
    /// list is already filled.
    /// </summary>
    public List<(Type feature, Type textualType)> FeaturesList { get; set; } = FeaturesListStatic;
    public IdbContextImplementation IdbContextImplementation { get; set; } = IdbMongoFactory.Implementation;

    public Action InitializeDocker { get; set; } = () =>
    {
        var databaseHost = ConfigurationProvider.Instance.GetConfiguration<FuotaConfiguration>().DatabaseHost;
        var localDatabaseHost = IdbFactory.Instance.LocalMongoContext.DatabaseHost;
        // With a remote database host there is no local container to manage, so the action returns
        // without touching Docker.
        if (databaseHost != localDatabaseHost)
            return;

        var dockerContainerDescriptor = DockerFactory.Instance.DefaultMongoDb;
        switch (DockerController.GetContainerState(dockerContainerDescriptor))
        {
            case DockerContainerState.Exited:
                DockerController.ResetSafe(dockerContainerDescriptor, false);
                Console.WriteLine("Start MongoDb Container");
                break;
            case DockerContainerState.Running:
                DockerController.RestartSafe(dockerContainerDescriptor);
                break;
        }
    };

    public void CheckInitialization()
    {
    }

    public static List<(Type feature, Type textualType)> FeaturesListStatic { get; set; } = new()
    {
        (typeof(BaseFeature), typeof(IngeliStdText)),
        (typeof(FuotaPlatformFeature), typeof(I18nText.FuotaPlatformEngineText)),
    };
    public bool DebugMode => false;
    public string RootEnvironmentVariable => "FUOTA";
    /// <summary>
    /// Each read builds a new list, and the only entry is the FuotaConfiguration default.
    /// </summary>
    public List<IConfiguration> DefaultConfigurations => new()
    {
        new FuotaConfiguration().DefaultValue,
    };

    /// <summary>
    /// Each read returns a new factory instance.
    /// </summary>
    public IApplicationFactory ApplicationFactory => new FuotaApplicationFactory();
    public IamFlowFactory IamFlowFactory => new IamFlowFactory();
}
