/*
 * Reads and persists Unix environment variables through shell commands: Load echoes the variable
 * and, on empty output, stores the default through Save and returns it, while Save drops earlier
 * export lines for the name from the profile.d script before adding the new one.
 */
namespace IxteTix.Configuration
{
    using System;
    using System.Text.RegularExpressions;

    using IxteTix.Shell;

    /// <summary>
    /// Environment Variable Handler specialize for the UNIX based operating systems.
    /// </summary>
    public class UnixEnvironmentVariableHandler : IEnvironmentVariableHandler
    {
        private readonly UnixShell _shell;

        private readonly UnixShellCommand _shellCommand;

        /// <summary>
        /// The constructor of the <see cref="UnixEnvironmentVariableHandler"/>.
        /// </summary>
        public UnixEnvironmentVariableHandler()
        {
            this._shell = new UnixShell();
            this._shellCommand = new UnixShellCommand();
        }

        /// <inheritdoc />
        public string? Load(string variableName, string? defaultValue)
        {
            if (string.IsNullOrEmpty(variableName))
            {
                throw new ArgumentNullException(nameof(variableName), "The environment variable name cannot be null.");
            }

            // The name goes unquoted after echo $, so only letters, digits and underscores may
            // reach the shell.
            EnsureSafeName(variableName);

            string? result = this._shell.Execute("echo $" + variableName);
            // An empty echo counts as unset, so a variable set to an empty string is also replaced
            // by the default.
            if (string.IsNullOrEmpty(result))
            {
                this.Save(variableName, defaultValue);
                result = defaultValue;
            }

            return result;
        }

        /// <inheritdoc />
        public void Save(string variableName, string? value)
        {
            EnsureSafeName(variableName);

            string profileScriptPath = "/etc/profile.d/var_prireren.sh";
            if (this._shellCommand.FileExists(profileScriptPath))
            {
                // Removes every earlier export line for this name; -i.bak keeps the previous
                // script as a backup.
                this._shell.Execute($"sed -i.bak '/export {variableName}=/d' {profileScriptPath}");
            }

            value ??= string.Empty;
            // Single-quotes the value and rewrites each inner quote as '"'"'; for example a'b
            // becomes 'a'"'"'b', and a null value becomes ''.
            value = $"'{value.Replace("'", "'\"'\"'")}'";
            string exportCommand = "export " + variableName + "=" + value;
            this._shellCommand.WriteInFile(exportCommand, profileScriptPath);
        }

        /// <summary>
        /// Ensures the variable name only holds characters that are safe to place in a shell command.
        /// </summary>
        /// <param name="variableName">The name of the environment variable.</param>
        private static void EnsureSafeName(string? variableName)
        {
            if (!string.IsNullOrEmpty(variableName) && !Regex.IsMatch(variableName, "^[A-Za-z0-9_]+$"))
            {
                throw new ArgumentException("The environment variable name contains invalid characters.", nameof(variableName));
            }
        }
    }
}
