namespace IxteTix.Configuration
{
    /// <summary>
    /// Provides configuration path and common path based on the provided assembly name and version name.
    /// </summary>
    public interface IConfigurationPathProvider
    {
        /// <summary>
        /// Gets the configuration path based on the provided assembly name and version name.
        /// </summary>
        /// <param name="assemblyName">The name of the assembly.</param>
        /// <param name="versionName">The version of the assembly.</param>
        /// <returns>The configuration path.</returns>
        string GetConfigurationPath(string assemblyName, string versionName);

        /// <summary>
        /// Gets the common path based on the provided assembly name and version name.
        /// </summary>
        /// <param name="assemblyName">The name of the assembly.</param>
        /// <param name="versionName">The version of the assembly.</param>
        /// <returns>The common configuration path.</returns>
        string GetCommonPath(string assemblyName, string versionName);
    }
}
