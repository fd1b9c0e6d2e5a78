namespace IxteTix.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    using PrirerenStd.Configuration;
    using Newtonsoft.Json;

    /// <summary>
    /// Represents a configuration handler that utilizes environment variables for loading and saving configuration data.
    /// </summary>
    public class EnvironmentVariableConfigurationHandler : IConfigurationHandler
    {
        /// <summary>
        /// Platform-specific reader and writer of single variables; this class only builds names
        /// and JSON.
        /// </summary>
        private readonly IEnvironmentVariableHandler _environmentVariableHandler;

        /// <summary>
        /// The constructor of the EnvironmentVariableConfigurationHandler.
        /// </summary>
        /// <param name="environmentVariableHandler">The environment variable handler to use.</param>
        public EnvironmentVariableConfigurationHandler(IEnvironmentVariableHandler environmentVariableHandler)
        {
            this._environmentVariableHandler = environmentVariableHandler;
        }

        /// <inheritdoc />
        public string? Load(string filepath, string configurationName, string? defaultJsonString)
        {
            if (defaultJsonString == null)
            {
                return null;
            }

            // Only keys present in the default JSON are loaded, so a setting absent from the
            // default is never read back.
            Dictionary<string, string?> valuesDictionary = this.ExtractValues(defaultJsonString);
            StringBuilder sb = new StringBuilder();
            using (JsonTextWriter writer = new JsonTextWriter(new StringWriter(sb)))
            {
                writer.WriteStartObject();
                foreach ((string key, string? value) in valuesDictionary)
                {
                    writer.WritePropertyName(key);
                    // Variable name is prefix, configuration name and key joined by underscores,
                    // e.g. "PRIREREN_APP_1_0_0_0_main_Port".
                    string? environmentVariableValue = this._environmentVariableHandler.Load($"{filepath}_{configurationName}_{key}", value);

                    // Every value is written back as a JSON string, so a default of 8080 loads as
                    // "8080".
                    writer.WriteValue(environmentVariableValue);
                }

                writer.WriteEnd();
                return sb.ToString();
            }
        }

        /// <inheritdoc />
        public void Save(string filepath, string configurationName, string jsonString)
        {
            Dictionary<string, string?> dicToSave = this.ExtractValues(jsonString);

            foreach ((string key, string? value) in dicToSave)
            {
                // Each top-level key becomes its own variable, named as in Load.
                this._environmentVariableHandler.Save($"{filepath}_{configurationName}_{key}", value);
            }
        }

        /// <summary>
        /// Extracts values from a JSON string.
        /// </summary>
        /// <param name="jsonString">The JSON string to extract values from.</param>
        /// <returns>A dictionary containing the extracted values.</returns>
        /// <exception cref="Exception">Thrown when attempting to convert a complex object to environment variables.</exception>
        internal Dictionary<string, string?> ExtractValues(string jsonString)
        {
            // Flattens one level of JSON into key and text pairs; a repeated key keeps its last
            // value.
            Dictionary<string, string?> valuesDictionary = new Dictionary<string, string?>();

            // Dates are kept as the text they were written as.
            JsonTextReader reader = new JsonTextReader(new StringReader(jsonString)) { DateParseHandling = DateParseHandling.None };
            string? key = null;
            while (reader.Read())
            {
                // A property name is remembered until the next value token consumes it.
                if (reader.TokenType == JsonToken.PropertyName && reader.ValueType == typeof(string))
                {
                    key = (string?)reader.Value;
                }
                else if (key != null)
                {
                    // Nested objects or arrays cannot map to one variable, so the whole extraction
                    // fails.
                    if (reader.TokenType == JsonToken.StartObject || reader.TokenType == JsonToken.StartArray)
                    {
                        throw new Exception("Impossible to convert complex object to environment variables");
                    }

                    // Token types not listed below leave the value as an empty string.
                    string? value = string.Empty;
                    switch (reader.TokenType)
                    {
                        case JsonToken.Null:
                            value = null;
                            break;
                        case JsonToken.Integer:
                        case JsonToken.Float:
                        case JsonToken.String:
                        case JsonToken.Boolean:
                            value = reader.Value?.ToString();
                            break;
                    }

                    valuesDictionary[key] = value;
                    // Cleared so only the first value after a name is taken.
                    key = null;
                }
            }

            return valuesDictionary;
        }
    }
}
