namespace PrirerenStd.Configuration
{
    using System;
    using System.Collections.Concurrent;

    using Newtonsoft.Json;

    /// <summary>
    /// Keeps one instance of each configuration type and stores it as JSON through the configured handler.
    /// Without a handler, configurations live in memory only.
    /// </summary>
    public class ConfigurationProvider
    {
        public static ConfigurationProvider Instance { get; } = new ConfigurationProvider();

        private readonly ConcurrentDictionary<Type, object> _configurations = new ConcurrentDictionary<Type, object>();

        private IConfigurationHandler? _handler;

        private string _configurationPath = string.Empty;

        /// <summary>
        /// Sets where configurations are stored; instances read before are dropped, so they are loaded again from there.
        /// </summary>
        public void Initialize(IConfigurationHandler handler, string configurationPath)
        {
            this._handler = handler;
            this._configurationPath = configurationPath;
            this._configurations.Clear();
        }

        public T GetConfiguration<T>()
        {
            return (T)this._configurations.GetOrAdd(typeof(T), type => this.Load(type));
        }

        /// <summary>
        /// Loads a configuration given by its default value, which writes that default where none is stored.
        /// </summary>
        public object GetConfiguration(IConfiguration defaultConfiguration)
        {
            return this._configurations.GetOrAdd(defaultConfiguration.GetType(), type => this.Load(type, defaultConfiguration));
        }

        public void SetConfiguration<T>(T configuration)
        {
            this._configurations[typeof(T)] = configuration!;
        }

        public void SaveConfiguration<T>()
        {
            this._handler?.Save(this._configurationPath, typeof(T).Name, JsonConvert.SerializeObject(this.GetConfiguration<T>()));
        }

        private object Load(Type type, IConfiguration? defaultConfiguration = null)
        {
            object instance = Activator.CreateInstance(type)!;
            object defaultValue = defaultConfiguration ?? (instance as IConfiguration)?.DefaultValue ?? instance;
            string? json = this._handler?.Load(this._configurationPath, type.Name, JsonConvert.SerializeObject(defaultValue));
            return json == null ? defaultValue : JsonConvert.DeserializeObject(json, type) ?? defaultValue;
        }
    }
}
