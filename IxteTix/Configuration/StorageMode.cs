namespace IxteTix.Configuration
{
    /// <summary>
    /// Define the storage mode of the configuration.
    /// </summary>
    public enum StorageMode
    {
        /// <summary>
        /// The configuration is stored in a file.
        /// </summary>
        File,

        /// <summary>
        /// The configuration is stored in the environment variables.
        /// </summary>
        EnvironmentVariable,

        /// <summary>
        /// Configuration is store as a ciphered File.
        /// </summary>
        CipherFile,
    }
}
