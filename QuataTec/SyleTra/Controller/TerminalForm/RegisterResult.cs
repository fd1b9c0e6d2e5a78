using Newtonsoft.Json;

namespace SyleTra.Controller.TerminalForm;

/// <summary>
/// Represents the result of terminal registration.
/// </summary>
public class RegisterResult
{
    /// <summary>
    /// Gets or sets the state of the terminal registration result.
    /// </summary>
    [JsonProperty("s")]
    public TerminalRegisterResultState State { get; set; }

    /// <summary>
    /// Gets or sets the terminal transaction key.
    /// </summary>
    [JsonProperty("ttk")]
    public string TerminalTransactionKey { get; set; }

    /// <summary>
    /// Gets or sets the terminal id.
    /// </summary>
    [JsonProperty("ti")]
    public string TerminalId { get; set; }
}
