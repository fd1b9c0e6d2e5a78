namespace IxteTix.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    using PrirerenStd.Serialization.Json;

    using Newtonsoft.Json;

    /// <summary>
    /// Provides a registry used to configure the path to the commons and the user's directory for Unix.
    /// </summary>
    public class UnixRegistry
    {
        private readonly string _assemblyName;

        private readonly string _version;

        private readonly string _filePath;

        /// <summary>
        /// Entries are grouped by name and version joined with no separator, e.g. "App" and "1.0"
        /// give "App1.0".
        /// </summary>
        private string MasterKey => this._assemblyName + this._version;

        /// <summary>
        /// Starts empty, so a missing file behaves like a registry with no entries.
        /// </summary>
        private readonly UnixRegistryData _registry = new UnixRegistryData();

        /// <summary>
        /// The Constructor of the UnixRegistry.
        /// </summary>
        /// <param name="assemblyName">Assembly name.</param>
        /// <param name="version">Assembly version.</param>
        /// <param name="filePath">The file path.</param>
        public UnixRegistry(string assemblyName, string version, string filePath)
        {
            this._filePath = filePath;
            if (File.Exists(filePath))
            {
                JsonSerializer<UnixRegistryData> loadSerializer = new JsonSerializer<UnixRegistryData>();
                try
                {
                    // A read failure is wrapped, so callers see one exception type for a bad file.
                    this._registry = loadSerializer.ReadObject(filePath);
                }
                catch (Exception e)
                {
                    throw new UnixRegistryException("Failed to read unix registry", e);
                }
            }

            this._assemblyName = assemblyName;
            this._version = version;
        }

        /// <summary>
        /// Retrieve the registry value for the current assembly.
        /// </summary>
        /// <param name="key">The value key.</param>
        /// <returns>The value or null if not found.</returns>
        public string? GetValue(string key)
        {
            // A missing program group or key both give null rather than throwing.
            if (!this._registry.Datas.ContainsKey(this.MasterKey) || !this._registry.Datas[this.MasterKey].ContainsKey(key))
            {
                return null;
            }

            return this._registry.Datas[this.MasterKey][key];
        }

        /// <summary>
        /// Retrieve the configuration value or the default one if not found.
        /// </summary>
        /// <param name="key">The value key.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The value or the default one.</returns>
        public string GetValueOrDefault(string key, string defaultValue)
        {
            string? data = this.GetValue(key);
            if (data != null)
            {
                return data;
            }

            // Looking up a missing key writes the default to the file.
            this.SetValue(key, defaultValue);
            return defaultValue;
        }

        /// <summary>
        /// Set a registry value.
        /// It's set for the current assembly and version.
        /// </summary>
        /// <param name="key">Value key.</param>
        /// <param name="value">Value data.</param>
        public void SetValue(string key, string value)
        {
            if (!this._registry.Datas.ContainsKey(this.MasterKey))
            {
                // Creates the group on first write for this name and version.
                this._registry.Datas.Add(this.MasterKey, new Dictionary<string, string>());
            }

            this._registry.Datas[this.MasterKey][key] = value;

            JsonSerializer<UnixRegistryData> saveSerializer = new JsonSerializer<UnixRegistryData>();
            try
            {
                string? dirName = Path.GetDirectoryName(this._filePath);
                if (!Directory.Exists(dirName) && !string.IsNullOrEmpty(dirName))
                {
                    Directory.CreateDirectory(dirName);
                }

                // The whole file is rewritten with every group, not just this entry.
                saveSerializer.WriteObject(this._filePath, this._registry);
            }
            catch (Exception e)
            {
                // The message holds group, key and value to show which write failed.
                throw new UnixRegistryException($"Failed to write unix registry {this.MasterKey}/{key} => {value}", e);
            }
        }
    }

    /// <summary>
    /// The Unix Registry class is used to store autoconfiguration files path.
    /// </summary>
    [JsonObject]
    public class UnixRegistryData
    {
        /// <summary>
        /// Data dictionary for the registry.
        /// </summary>
        [JsonProperty("reg")]
        public Dictionary<string, Dictionary<string, string>> Datas { get; set; } = new Dictionary<string, Dictionary<string, string>>();
    }
}
