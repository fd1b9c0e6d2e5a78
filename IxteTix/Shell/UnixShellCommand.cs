namespace IxteTix.Shell
{
    using System.IO;

    /// <summary>
    /// File commands of a Unix shell, run at once.
    /// </summary>
    public class UnixShellCommand
    {
        private readonly UnixShell _shell = new UnixShell();

        public bool FileExists(string filepath)
        {
            return File.Exists(filepath);
        }

        /// <returns>The command that wrote the value.</returns>
        public string WriteInFile(string value, string file, bool append = true)
        {
            // A quoted here-document keeps the value as it is, quotes included.
            string command = $"cat {(append ? ">>" : ">")} {file} <<'PRIREREN_EOF'\n{value}\nPRIREREN_EOF";
            this._shell.Execute(command);
            return command;
        }
    }
}
