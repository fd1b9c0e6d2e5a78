using PrirerenStd.Security.Transaction.RemoteClient;

using SyleTra.Controller.TerminalForm;

using PrirerenStdDatabase.Service.Applications.Models;

using Newtonsoft.Json;

namespace QuataTec;


/// <summary>
/// Represents a remote client for communicating with terminal api router.
/// </summary>
public class TerminalApiRemoteClient : PublicTransactionApiRemoteClient, ITerminalRemoteClient
{
    /// <summary>
    /// Initializes a new instance of the TerminalApiRemoteClient class with the specified base URL and timeout.
    /// </summary>
    /// <param name="baseUrl">The base URL of the application.</param>
    public TerminalApiRemoteClient(string baseUrl, int timeoutMillisecond = 5000)
        : base(baseUrl, timeoutMillisecond) { }

    /// <summary>
    /// Registers a terminal.
    /// </summary>
    /// <param name="terminal">The terminal to register.</param>
    /// <returns>The registration result.</returns>
    public RegisterResult RegisterTerminal(Terminal terminal)
    {
        // This client derives from the public base and takes no terminal ID, since the terminal
        // has no transaction key until this call returns one in "ttk".
        return RequestPost<RegisterResult>("Irc/Terminal/RegisterTerminal", new TerminalRegisterTerminalArgs
        {
            Terminal = terminal
        });
    }
}

/// <summary>
/// Represents the arguments for registering a terminal.
/// </summary>
public class TerminalRegisterTerminalArgs
{
    /// <summary>
    /// The Terminal model is sent as is under the "terminal" key, so its own serialization decides
    /// the field names.
    /// </summary>
    [JsonProperty("terminal")]
    public Terminal Terminal { get; set; }
}
