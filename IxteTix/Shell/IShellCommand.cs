namespace IxteTix.Shell
{
    /// <summary>
    /// Represents the mode of a shell.
    /// </summary>
    public enum ShellMode
    {
        /// <summary>
        /// Single command.
        /// </summary>
        Single,

        /// <summary>
        /// Multiple commands.
        /// </summary>
        Multi,
    }

    /// <summary>
    /// Defines methods and properties for managing and interacting with a shell, such as executing commands, managing files, and configuring network settings.
    /// </summary>
    public interface IShellCommand
    {
        /// <summary>
        /// Gets or sets the current mode of the shell.
        /// </summary>
        ShellMode Mode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the shell should operate in verbose mode, where more detailed output is provided.
        /// </summary>
        bool Verbose { get; set; }

        /// <summary>
        /// Retrieves the current directory.
        /// </summary>
        /// <returns>The name of the current directory.</returns>
        public string GetCurrentDir();

        /// <summary>
        /// Retrieves the main UUID.
        /// </summary>
        /// <returns>The main UUID as a string.</returns>
        public string GetMainUuid();

        /// <summary>
        /// Gets the public IP address of the system.
        /// </summary>
        /// <returns>The public IP address as a string.</returns>
        public string GetPublicIp();

        /// <summary>
        /// Retrieves the IP address of the system.
        /// </summary>
        /// <returns>The IP address of the system.</returns>
        public string GetIp();

        /// <summary>
        /// Retrieves the netmask of the system.
        /// </summary>
        /// <returns>The netmask of the system.</returns>
        public string GetNetmask();

        /// <summary>
        /// Gets the gateway of the system.
        /// </summary>
        /// <returns>The gateway of the system.</returns>
        public string GetGateway();

        /// <summary>
        /// Check if a directory exists.
        /// </summary>
        /// <param name="directory">The directory path.</param>
        /// <returns>True if the directory exists, otherwise false.</returns>
        public bool DirectoryExists(string directory);

        /// <summary>
        /// Checks if a file exists.
        /// </summary>
        /// <param name="filepath">The file path.</param>
        /// <returns>True if the file exists, otherwise false.</returns>
        public bool FileExists(string filepath);

        /// <summary>
        /// Change the working directory.
        /// </summary>
        /// <param name="directory">The new directory path.</param>
        /// <returns>The command to the change directory.</returns>
        public string ChangeDirectory(string directory);

        /// <summary>
        /// Installs a server service with the specified ID and arguments.
        /// </summary>
        /// <param name="id">The ID of the service.</param>
        /// <param name="args">The arguments to be passed to the service.</param>
        /// <returns>The command to the install server.</returns>
        public string InstallServerService(string id, string? args = null);

        /// <summary>
        /// Starts a service based on the given ID.
        /// </summary>
        /// <param name="id">The ID of the service to start.</param>
        /// <returns>The command to the start service.</returns>
        public string StartService(string id);

        /// <summary>
        /// Stops the service with the specified ID.
        /// </summary>
        /// <param name="id"> The service ID.</param>
        /// <returns>The command to the stop service.</returns>
        public string StopService(string id);

        /// <summary>
        /// Restart a service with the specified ID.
        /// </summary>
        /// <param name="id">The service ID.</param>
        /// <returns>The command to the restart service.</returns>
        public string RestartService(string id);

        /// <summary>
        /// Removes a server with the specified ID.
        /// </summary>
        /// <param name="id">The ID of the server to be removed.</param>
        /// <returns>The command to the remove server.</returns>
        public string RemoveServerService(string id);

        /// <summary>
        /// Retrieves a file from an FTP server.
        /// </summary>
        /// <param name="url">The URL of the FTP server.</param>
        /// <param name="user">The username for accessing the FTP server.</param>
        /// <param name="password">The password for accessing the FTP server.</param>
        /// <param name="sourceFile"> The file to retrieve. </param>
        /// <param name="destFile"> The file destination of the retrieved file. </param>
        /// <returns>The command to execute to fetch the file.</returns>
        public string GetFileFromFtp(string url, string user, string password, string sourceFile, string destFile);

        /// <summary>
        /// Unzips a file.
        /// </summary>
        /// <param name="file">The file to unzip.</param>
        /// <returns>The command to execute to unzip.</returns>
        public string UnzipFile(string file);

        /// <summary>
        /// Removes the file at the given path.
        /// </summary>
        /// <param name="file"> The path of the file to be removed. </param>
        /// <returns>The command to execute to remove.</returns>
        public string RemoveFile(string file);

        /// <summary>
        /// Executes the given run and arguments, using the dotnet build system.
        /// </summary>
        /// <param name="targets">The targets to build.</param>
        /// <param name="args">The arguments to pass to the build system.</param>
        /// <returns>The command built to run the dotnet project.</returns>
        public string RunDotnet(string targets, string args);

        /// <summary>
        /// Writes a value in the specified file, optionally appending the value to the end of the file.
        /// </summary>
        /// <param name="value">The value to write.</param>
        /// <param name="file">The file to write to.</param>
        /// <param name="append">Whether to append the value to the end of the file. Default is true.</param>
        /// <returns>The command to execute to write in the file.</returns>
        public string WriteInFile(string value, string file, bool append = true);

        /// <summary>
        /// Executes the command associated with the object's current context.
        /// This method performs the action defined by the commands added through <see cref="IShell.AddCommand"/>.
        /// </summary>
        /// <returns>The result of the execution.</returns>
        public string Execute();
    }
}
