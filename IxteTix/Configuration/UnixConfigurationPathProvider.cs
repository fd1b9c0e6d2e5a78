namespace IxteTix.Configuration
{
    using System.IO;

    /// <summary>
    /// Configuration path provider for UNIX based operating systems.
    /// Define the path to the system and a entry for the access folder system directory.
    /// </summary>
    public class UnixConfigurationPathProvider : IConfigurationPathProvider
    {
        /// <summary>
        /// Default configuration root path
        /// </summary>
        private const string _configPath = "/var/prireren/config/";

        /// <summary>
        /// Default commons path
        /// </summary>
        private const string _defaultCommonPath = "/var/prireren/config/commons/";

        /// <summary>
        /// Default registry configuration path
        /// </summary>
        private const string _registryPath = "/var/prireren/config/registry";

        /// <summary>
        /// Entry key to get the configuration path
        /// </summary>
        private const string _keyConfiguration = "configuration";

        /// <summary>
        /// Entry key to get the common configuration path
        /// </summary>
        private const string _keyCommons = "commons";

        /// <inheritdoc />
        public string GetConfigurationPath(string assemblyName, string versionName)
        {
            // The registry file is reread on every call, so edits to it apply without restart.
            UnixRegistry registry = new UnixRegistry(assemblyName, versionName, _registryPath);
            // Default path is root plus assembly plus version; a missing entry gets stored on
            // first call.
            return registry.GetValueOrDefault(_keyConfiguration, Path.Combine(_configPath, $"{assemblyName}/{versionName}"));
        }

        /// <inheritdoc />
        public string GetCommonPath(string assemblyName, string versionName)
        {
            UnixRegistry registry = new UnixRegistry(assemblyName, versionName, _registryPath);
            // Missing commons entry is written with the shared default.
            return registry.GetValueOrDefault(_keyCommons, _defaultCommonPath);
        }
    }
}
