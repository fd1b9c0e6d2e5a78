namespace PrirerenStd.Configuration
{
    /// <summary>
    /// A configuration kept by <see cref="ConfigurationProvider"/>; DefaultValue is used while nothing is stored yet.
    /// </summary>
    public interface IConfiguration
    {
        IConfiguration DefaultValue { get; }
    }

    /// <summary>
    /// Reads and writes the JSON text of one configuration under a path.
    /// </summary>
    public interface IConfigurationHandler
    {
        string? Load(string filepath, string configurationName, string? defaultJsonString);

        void Save(string filepath, string configurationName, string jsonString);
    }
}
