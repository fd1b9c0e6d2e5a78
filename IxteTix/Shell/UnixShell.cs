namespace IxteTix.Shell
{
    using System.Collections.Generic;
    using System.Diagnostics;

    /// <summary>
    /// Runs commands in a bash login shell, so the variables exported by /etc/profile.d are seen.
    /// </summary>
    public class UnixShell : IShell
    {
        private readonly List<string> _commands = new List<string>();

        /// <inheritdoc />
        public string Execute(string command, out string error, out int exitCode)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo("/bin/bash") { RedirectStandardOutput = true, RedirectStandardError = true };
            startInfo.ArgumentList.Add("-lc");
            startInfo.ArgumentList.Add(command);
            using Process process = Process.Start(startInfo)!;
            Task<string> errorTask = process.StandardError.ReadToEndAsync();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            error = errorTask.Result.TrimEnd('\n');
            exitCode = process.ExitCode;
            // The trailing newline is dropped, so an unset variable echoes as an empty string.
            return output.TrimEnd('\n');
        }

        /// <inheritdoc />
        public string Execute(string command)
        {
            return this.Execute(command, out _, out _);
        }

        /// <inheritdoc />
        public string Execute()
        {
            string output = this.Execute(string.Join('\n', this._commands));
            this._commands.Clear();
            return output;
        }

        /// <inheritdoc />
        public void AddCommand(string command)
        {
            this._commands.Add(command);
        }
    }
}
