namespace IxteTix.Configuration
{
    using System;
    using System.IO;

    /// <summary>
    /// The WindowsConfigurationPathProvider class is responsible for providing the path to the configuration file.
    /// It retrieves the configuration path from the registry keys defined for the calling assembly.
    /// </summary>
    public class WindowsConfigurationPathProvider : IConfigurationPathProvider
    {
        /// <summary>
        /// Default root path
        /// </summary>
        private const string _defaultRoot = @"%appdata%\ingeli\";

        /// <inheritdoc />
        public string GetConfigurationPath(string assemblyName, string versionName)
        {
            // Registry subkey is named after the assembly, with the version below it.
            WindowsRegistryKeyHandler registry = new WindowsRegistryKeyHandler(assemblyName);

            // Environment variables are expanded after lookup, so a stored "%appdata%" value works
            // as well as the default.
            return Environment.ExpandEnvironmentVariables(registry.GetOrDefault(versionName, "config-dir", Path.Combine(_defaultRoot, assemblyName, versionName)));
        }

        /// <inheritdoc />
        public string GetCommonPath(string assemblyName, string versionName)
        {
            WindowsRegistryKeyHandler registry = new WindowsRegistryKeyHandler(assemblyName);

            // The common folder is shared across versions, but its registry entry is still kept
            // per version.
            return Environment.ExpandEnvironmentVariables(registry.GetOrDefault(versionName, "common-dir", Path.Combine(_defaultRoot, "common")));
        }
    }
}
