using SyleTra.Controller.TerminalForm;
using PrirerenStdDatabase.Service.Applications.Models;

namespace QuataTec;

/// <summary>
/// Represents a remote client for terminal operations.
/// </summary>
public interface ITerminalRemoteClient
{
    /// <summary>
    /// Registers a terminal with the provided terminal information.
    /// </summary>
    /// <param name="terminal">The terminal information.</param>
    /// <returns>The register result.</returns>
    RegisterResult RegisterTerminal(Terminal terminal);
}
