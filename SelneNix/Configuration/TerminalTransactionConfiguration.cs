using Newtonsoft.Json;
using PrirerenStd.Configuration;

namespace SelneNix.Configuration;

/// <summary>
/// The id and transaction key the sign-in service gave this phone when it registered it as a terminal.
/// </summary>
public class TerminalTransactionConfiguration : IConfiguration
{
    [JsonIgnore]
    public IConfiguration DefaultValue => new TerminalTransactionConfiguration();

    public string TerminalId { get; set; } = string.Empty;

    public string TerminalTransactionKey { get; set; } = string.Empty;

    /// <summary>
    /// True once the terminal is registered: both its id and its key are known.
    /// </summary>
    public bool IsValid()
    {
        return !string.IsNullOrWhiteSpace(TerminalId) && !string.IsNullOrWhiteSpace(TerminalTransactionKey);
    }
}
