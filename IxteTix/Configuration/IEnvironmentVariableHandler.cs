namespace IxteTix.Configuration
{
    /// <summary>
    /// Handles loading and saving of environment variables.
    /// </summary>
    public interface IEnvironmentVariableHandler
    {
        /// <summary>
        /// Loads the value of an environment variable.
        /// </summary>
        /// <param name="variableName">The name of the environment variable.</param>
        /// <param name="defaultValue">The default value of the environment variable if not found.</param>
        /// <returns>The value of the environment variable or the default value if not found.</returns>
        string? Load(string variableName, string? defaultValue);

        /// <summary>
        /// Saves the value to an environment variable.
        /// </summary>
        /// <param name="variableName">The name of the environment variable.</param>
        /// <param name="value"> The value to bo saved</param>
        void Save(string variableName, string? value);
    }
}
