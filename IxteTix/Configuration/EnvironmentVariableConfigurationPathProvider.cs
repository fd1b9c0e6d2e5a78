namespace IxteTix.Configuration
{
    using System;
    using System.Text.RegularExpressions;

    /// <summary>
    /// A class that provides the environment variable prefixes used for the configuration and the commons.
    /// Characters that are not allowed in a variable name are replaced by an underscore.
    /// </summary>
    public class EnvironmentVariableConfigurationPathProvider : IConfigurationPathProvider
    {
        private const string _configPath = "PRIREREN";

        private const string _defaultCommonPath = "PRIREREN_COMMONS";

        /// <inheritdoc />
        public string GetConfigurationPath(string assemblyName, string versionName)
        {
            // Upper-cased and cleaned, e.g. "app" and "1.0" give "PRIREREN_APP_1_0".
            return this.CleanInvalidChar($"{_configPath}_{assemblyName.ToUpper()}_{versionName.ToUpper()}");
        }

        /// <inheritdoc />
        public string GetCommonPath(string assemblyName, string versionName)
        {
            // Shared by every program, so assembly and version are not used.
            return this.CleanInvalidChar(_defaultCommonPath);
        }

        private string CleanInvalidChar(string name)
        {
            // Every non-word character, such as a dot or dash, becomes an underscore.
            return Regex.Replace(name, "\\W", "_");
        }
    }
}
