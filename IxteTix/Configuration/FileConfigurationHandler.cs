namespace IxteTix.Configuration
{
    using System;
    using System.IO;
    using System.Text;

    using PrirerenStd.Configuration;
    using PrirerenStd.Cryptography;

    /// <summary>
    /// Represents a configuration handler that uses file-based storage.
    /// </summary>
    public class FileConfigurationHandler : IConfigurationHandler
    {
        private readonly bool _cipherData;

        private readonly string _cipherKey;

        /// <summary>
        /// The constructor of the FileConfigurationHandler.
        /// </summary>
        /// <param name="cipherData">Indicates whether to cipher the data. By default, it's false.</param>
        /// <param name="cipherKey">The key used for cipher data. By default, a built-in key is used</param>
        public FileConfigurationHandler(bool cipherData = false, string? cipherKey = null)
        {
            this._cipherData = cipherData;
            // Without a key, the built-in constant is used both to name and to encrypt files.
            this._cipherKey = cipherKey ?? "CIPHER_KEY_PLACEHOLDER";
        }

        /// <summary>
        /// Get the path to the configuration file
        /// </summary>
        /// <param name="filepath">The file path to the configuration file.</param>
        /// <param name="configurationName">The configuration Name</param>
        /// <returns>The file path to the configuration file.</returns>
        private string GetConfigFileName(string filepath, string configurationName)
        {
            return Path.Combine(filepath, this.GetFileName(configurationName));
        }

        private string GetFileName(string configurationName)
        {
            // In cipher mode the name is a keyed hash with no ".json" extension, so changing the
            // key makes existing files unreachable.
            return this._cipherData ? Hasher.MakePathCompatibleHash(configurationName, this._cipherKey) : configurationName + ".json";
        }

        /// <inheritdoc />
        public string? Load(string filepath, string configurationName, string? defaultJsonString)
        {
            // A missing file with a default creates the file, so the first load also persists the
            // default.
            if (!File.Exists(this.GetConfigFileName(filepath, configurationName)))
            {
                if (defaultJsonString == null)
                {
                    return null;
                }

                // Default is saved, encrypted in cipher mode, before being returned.
                this.Save(filepath, configurationName, defaultJsonString);
                return defaultJsonString;
            }

            // Read as UTF-8 to match how Save writes.
            string fileContent = File.ReadAllText(this.GetConfigFileName(filepath, configurationName), Encoding.UTF8);
            return this.Decrypt(fileContent);
        }

        /// <inheritdoc />
        public void Save(string filepath, string configurationName, string jsonString)
        {
            if (filepath == null)
            {
                throw new ArgumentNullException(nameof(filepath));
            }

            if (!Directory.Exists(filepath))
            {
                // Creates the whole folder chain so the first save works on a fresh machine.
                Directory.CreateDirectory(filepath);
            }

            File.WriteAllText(this.GetConfigFileName(filepath, configurationName), this.Encrypt(jsonString), encoding: Encoding.UTF8);
        }

        private string Encrypt(string data)
        {
            return this._cipherData ? Encryption.Encrypt(data, this._cipherKey, true) : data;
        }

        private string Decrypt(string data)
        {
            return this._cipherData ? Encryption.Decrypt(data, this._cipherKey) : data;
        }
    }
}
