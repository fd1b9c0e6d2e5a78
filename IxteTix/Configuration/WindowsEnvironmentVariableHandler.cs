namespace IxteTix.Configuration
{
    using System;

    /// <summary>
    /// Handles the access to the Environment Variable from a Windows PC.
    /// </summary>
    public class WindowsEnvironmentVariableHandler : IEnvironmentVariableHandler
    {
        /// <inheritdoc />
        public string? Load(string variableName, string? defaultValue)
        {
            // Only the user scope is read, not process or machine variables.
            string? entry = Environment.GetEnvironmentVariable(variableName, EnvironmentVariableTarget.User);

            // A set but empty variable is returned as is and never replaced by the default.
            if (entry == null)
            {
                // Only a non-empty default value is saved
                if (defaultValue != null && (defaultValue.GetType() != typeof(string) || defaultValue != string.Empty))
                {
                    this.Save(variableName, defaultValue);
                }

                entry = defaultValue;
            }

            return entry;
        }

        /// <inheritdoc />
        public void Save(string variableName, string? value)
        {
            // A null value deletes the user variable.
            Environment.SetEnvironmentVariable(variableName, value, EnvironmentVariableTarget.User);
        }
    }
}
