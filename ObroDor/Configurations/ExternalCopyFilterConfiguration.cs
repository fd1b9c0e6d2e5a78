/*
 * Credential settings, a username and password, are read from JSON under matching names, and
 * DefaultValue returns a new instance holding these defaults.
 */
using PrirerenStd.Configuration;
using Newtonsoft.Json;

namespace ObroDor.Configurations;

public class ExternalCopyFilterConfiguration : IConfiguration
{
    [JsonIgnore]
    public IConfiguration DefaultValue => new ExternalCopyFilterConfiguration();

    [JsonProperty("Password")]
    public string? Password { get; set; } = "NatsPassword";

    [JsonProperty("Username")]
    public string? Username { get; set; } = "NatsUsername";
}
