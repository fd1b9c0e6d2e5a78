namespace IxteTix.Configuration
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Runtime.InteropServices;

    using PrirerenStd.Configuration;

    /// <summary>
    /// Provides configuration-related functionalities for desktop-based applications, including file or
    /// environment-variable handling based on the operating system.
    /// </summary>
    public class ConfigurationProviderDesktop : IConfigurationHandler
    {
        /// <summary>
        /// Used as the per-program part of every path or variable prefix, so changing it moves
        /// where settings are found.
        /// </summary>
        private readonly string _assemblyName;

        private readonly string _versionName;

        private readonly IConfigurationPathProvider _configurationPathProvider;

        private readonly IConfigurationHandler _configurationHandler;

        /// <summary>
        /// When set, GetConfigurationPath returns it as is and never asks the path provider, so no
        /// registry entry is read or written.
        /// </summary>
        internal string? _configurationPathOverride; // For internal use only. Define the path where the configuration file is located.

        /// <summary>
        /// The constructor of the ConfigurationProviderDesktop.
        /// </summary>
        /// <param name="assemblyName"> The name of the assembly. </param>
        /// <param name="versionName"> The version of the assembly. </param>
        /// <param name="storageMode"> The storage mode, determining how the data will be saved. </param>
        /// <exception cref="NotImplementedException"> Thrown when the operating system or configuration storage mode is not supported. </exception>
        public ConfigurationProviderDesktop(string assemblyName, string? versionName, StorageMode storageMode)
        {
            this._assemblyName = assemblyName;
            this._versionName = versionName;
            // Path provider and handler are always chosen together; on Windows the path comes from
            // the registry, or from a variable prefix in environment mode.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // The class for managing configuration data, according to the different storage modes
                switch (storageMode)
                {
                    case StorageMode.File:
                        this._configurationPathProvider = new WindowsConfigurationPathProvider();
                        this._configurationHandler = new FileConfigurationHandler();
                        break;
                    // Environment mode pairs a variable-name prefix with the handler, so the
                    // "path" becomes the start of each variable name.
                    case StorageMode.EnvironmentVariable:
                        this._configurationPathProvider = new EnvironmentVariableConfigurationPathProvider();
                        this._configurationHandler = new EnvironmentVariableConfigurationHandler(new WindowsEnvironmentVariableHandler());
                        break;
                    // Cipher mode keeps the same folder as plain files; only the file name and
                    // content change.
                    case StorageMode.CipherFile:
                        this._configurationPathProvider = new WindowsConfigurationPathProvider();
                        this._configurationHandler = new FileConfigurationHandler(true);
                        break;
                    default:
                        throw new NotImplementedException("Système de stockage de configuration non géré : " + storageMode);
                }
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux) || RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                // Linux and macOS share the Unix providers, which read the registry file instead
                // of the Windows registry.
                switch (storageMode)
                {
                    case StorageMode.File:
                        this._configurationPathProvider = new UnixConfigurationPathProvider();
                        this._configurationHandler = new FileConfigurationHandler();
                        break;
                    case StorageMode.EnvironmentVariable:
                        this._configurationPathProvider = new EnvironmentVariableConfigurationPathProvider();
                        this._configurationHandler = new EnvironmentVariableConfigurationHandler(new UnixEnvironmentVariableHandler());
                        break;
                    case StorageMode.CipherFile:
                        this._configurationPathProvider = new UnixConfigurationPathProvider();
                        this._configurationHandler = new FileConfigurationHandler(true);
                        break;
                    default:
                        throw new NotImplementedException("Système de stockage de configuration non géré : " + storageMode);
                }
            }
            else
            {
                // Any other platform fails at construction rather than on the first load or save.
                throw new NotImplementedException("Système d'exploitation non géré");
            }
        }

        /// <summary>
        /// This constructor is used to create a new instance of ConfigurationProviderDesktop with the specified storage mode.
        /// The results will be save in a file in the specified folder.
        /// The name of the application and the version will be used to create a relative folder.
        /// </summary>
        /// <param name="mode"> The storage mode, determining how the data will be saved. By default it will be save in a file.</param>
        public ConfigurationProviderDesktop(StorageMode mode = StorageMode.File)
            : this(
                AssemblyName.GetAssemblyName(Assembly.GetCallingAssembly().Location).Name,
                AssemblyName.GetAssemblyName(Assembly.GetCallingAssembly().Location).Version?.ToString(),
                mode)
        {
        }

        /// <summary>
        /// Retrieve the configuration path associated with an assembly and version.
        /// </summary>
        /// <returns> The configuration path. </returns>
        public string GetConfigurationPath()
        {
            // The override wins over the provider; GetCommonPath ignores it.
            return this._configurationPathOverride ?? this._configurationPathProvider.GetConfigurationPath(this._assemblyName, this._versionName);
        }

        /// <summary>
        /// Retrieve the common path associated with an assembly and version.
        /// </summary>
        /// <returns> The common path. </returns>
        public string GetCommonPath()
        {
            // Always comes from the provider, even when the configuration path is overridden.
            return this._configurationPathProvider.GetCommonPath(this._assemblyName, this._versionName);
        }

        /// <summary>
        /// Delegate load configuration (see value injection)
        /// </summary>
        /// <param name="filepath"> The configuration path. </param>
        /// <param name="configurationName"> The configuration name. </param>
        /// <param name="defaultJsonString"> The default JSON content. </param>
        /// <returns> The loaded JSON content. </returns>
        public string? Load(string filepath, string configurationName, string? defaultJsonString)
        {
            // Forwards to the handler chosen in the constructor; a missing default may yield null.
            return this._configurationHandler.Load(filepath, configurationName, defaultJsonString);
        }

        /// <summary>
        /// Delegate save configuration (see value injection)
        /// </summary>
        /// <param name="filepath"> The configuration path. </param>
        /// <param name="configurationName"> The configuration name. </param>
        /// <param name="jsonString"> The JSON content to save. </param>
        public void Save(string filepath, string configurationName, string jsonString)
        {
            this._configurationHandler.Save(filepath, configurationName, jsonString);
        }
    }
}
