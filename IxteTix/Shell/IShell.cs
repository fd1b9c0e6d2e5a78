namespace IxteTix.Shell
{
    /// <summary>
    /// The interface to manage the shell.
    /// </summary>
    public interface IShell
    {
        /// <summary>
        /// Execute a command in the shell.
        /// </summary>
        /// <param name="command">The command to execute.</param>
        /// <param name="error">The error message returned by the command.</param>
        /// <param name="exitCode">The exit code of the command.</param>
        /// <returns>The message of the result.</returns>
        public string Execute(string command, out string error, out int exitCode);

        /// <summary>
        /// Execute a command in the shell.
        /// </summary>
        /// <param name="command">The command to execute.</param>
        /// <returns>The message of the result.</returns>
        public string Execute(string command);

        /// <summary>
        /// Execute the commands that have been added to the shell.
        /// </summary>
        /// <returns>The message created by executing the command.</returns>
        public string Execute();

        /// <summary>
        /// Add a command to the list of commands to be executed.
        /// </summary>
        /// <param name="command">The command to add.</param>
        public void AddCommand(string command);
    }
}
