/*
 * Holds the URL and sender e-mail for each brand of each application, read from JSON by the keys
 * in the JsonProperty attributes. QuavevioApplicationFactory reads one instance of each class and
 * passes each URL and e-mail pair into an ApplicationEndpoint for the matching brand. Each class
 * implements IConfiguration and exposes a DefaultValue that builds a new localhost instance on
 * every read. Because DefaultValue is marked JsonIgnore, it is never written to or read from JSON.
 */
namespace BelvoZo.Configuration;

using PrirerenStd.Configuration;
using Newtonsoft.Json;

/// <summary>
/// The JSON keys match the property names, so a rename here must also be made in the configuration
/// files.
/// </summary>
public class ExtensionAppEndpointsConfiguration : IConfiguration
{
    /// <summary>
    /// If this key is missing from the JSON, Newtonsoft leaves the property null, so the factory
    /// passes null into the endpoint.
    /// </summary>
    [JsonProperty("NorveraUrl")]
    public string? NorveraUrl { get; set; }

    [JsonProperty("AldariaUrl")]
    public string? AldariaUrl { get; set; }

    [JsonProperty("SolderioUrl")]
    public string? SolderioUrl { get; set; }

    /// <summary>
    /// SolUrl has no default value and is not used by any endpoint registered in the factory.
    /// </summary>
    [JsonProperty("SolUrl")]
    public string? SolUrl { get; set; }

    [JsonProperty("NorveraEmail")]
    public string? NorveraEmail { get; set; }

    [JsonProperty("AldariaEmail")]
    public string? AldariaEmail { get; set; }

    [JsonProperty("SolderioEmail")]
    public string? SolderioEmail { get; set; }

    /// <summary>
    /// Localhost fallback used when no configuration is supplied; every extension brand points at
    /// the same port, 5120.
    /// </summary>
    [JsonIgnore]
    public IConfiguration DefaultValue =>
        new ExtensionAppEndpointsConfiguration
        {
            NorveraUrl = "https://localhost:5120",
            AldariaUrl = "https://localhost:5120",
            SolderioUrl = "https://localhost:5120",
            NorveraEmail = "auto@mail.example",
            AldariaEmail = "auto@mail.example",
            SolderioEmail = "auto@mail.example"
        };
}

/// <summary>
/// Holds a single brand-neutral pair that the factory uses for the heatPumpApp_default endpoint,
/// which is built with the LorbemexConnect theme.
/// </summary>
public class HeatpumpAppEndpointsConfiguration : IConfiguration
{
    [JsonProperty("DefaultUrl")]
    public string? DefaultUrl { get; set; }

    [JsonProperty("DefaultEmail")]
    public string? DefaultEmail { get; set; }

    /// <summary>
    /// Points at localhost port 5005. Each read returns a new object, so changing one default does
    /// not change the next one.
    /// </summary>
    [JsonIgnore]
    public IConfiguration DefaultValue =>
        new HeatpumpAppEndpointsConfiguration
        {
            DefaultUrl = "https://localhost:5005",
            DefaultEmail = "auto@mail.example"
        };
}

/// <summary>
/// Has no AldariaEmail key. The factory builds the Aldaria maintainer endpoint with
/// LorbemexConnectEmail instead.
/// </summary>
public class MaintainerAppEndpointsConfiguration : IConfiguration
{
    [JsonProperty("NorveraUrl")]
    public string? NorveraUrl { get; set; }

    [JsonProperty("AldariaUrl")]
    public string? AldariaUrl { get; set; }

    [JsonProperty("NorveraEmail")]
    public string? NorveraEmail { get; set; }

    /// <summary>
    /// The Aldaria, LorbemexConnect and Solderio maintainer endpoints all take their e-mail from
    /// this key, so changing it changes all three.
    /// </summary>
    [JsonProperty("LorbemexConnectEmail")]
    public string? LorbemexConnectEmail { get; set; }

    [JsonProperty("LorbemexConnectUrl")]
    public string? LorbemexConnectUrl { get; set; }

    [JsonProperty("SolderioUrl")]
    public string? SolderioUrl { get; set; }

    /// <summary>
    /// The defaults give every maintainer brand one local port, 5001, and set only the two e-mails
    /// the factory reads.
    /// </summary>
    [JsonIgnore]
    public IConfiguration DefaultValue =>
        new MaintainerAppEndpointsConfiguration
        {
            NorveraUrl = "https://localhost:5001",
            AldariaUrl = "https://localhost:5001",
            LorbemexConnectUrl = "https://localhost:5001",
            SolderioUrl = "https://localhost:5001",
            NorveraEmail = "auto@mail.example",
            LorbemexConnectEmail = "auto@mail.example"
        };
}

/// <summary>
/// Has one URL and e-mail pair for each of the five pro endpoints. Each pair feeds only the
/// endpoint of the same brand.
/// </summary>
public class ProAppEndpointsConfiguration : IConfiguration
{
    [JsonProperty("NorveraUrl")]
    public string? NorveraUrl { get; set; }

    [JsonProperty("AldariaUrl")]
    public string? AldariaUrl { get; set; }

    [JsonProperty("LorbemexConnectUrl")]
    public string? LorbemexConnectUrl { get; set; }

    [JsonProperty("SolleFenUrl")]
    public string? SolleFenUrl { get; set; }

    [JsonProperty("VelviriaUrl")]
    public string? VelviriaUrl { get; set; }

    [JsonProperty("NorveraEmail")]
    public string? NorveraEmail { get; set; }

    [JsonProperty("AldariaEmail")]
    public string? AldariaEmail { get; set; }

    [JsonProperty("LorbemexConnectEmail")]
    public string? LorbemexConnectEmail { get; set; }

    [JsonProperty("SolleFenEmail")]
    public string? SolleFenEmail { get; set; }

    [JsonProperty("VelviriaEmail")]
    public string? VelviriaEmail { get; set; }

    /// <summary>
    /// All pro app brands fall back to port 7144, with one shared sender e-mail.
    /// </summary>
    [JsonIgnore]
    public IConfiguration DefaultValue =>
        new ProAppEndpointsConfiguration
        {
            NorveraUrl = "https://localhost:7144",
            AldariaUrl = "https://localhost:7144",
            LorbemexConnectUrl = "https://localhost:7144",
            SolleFenUrl = "https://localhost:7144",
            VelviriaUrl = "https://localhost:7144",
            NorveraEmail = "auto@mail.example",
            AldariaEmail = "auto@mail.example",
            LorbemexConnectEmail = "auto@mail.example",
            SolleFenEmail = "auto@mail.example",
            VelviriaEmail = "auto@mail.example"
        };
}

/// <summary>
/// Only the Aldaria brand exists for the simulator. The factory turns it into the
/// simulatorApp_aldaria endpoint.
/// </summary>
public class SimulatorAppEndpointsConfiguration : IConfiguration
{
    [JsonProperty("AldariaUrl")]
    public string? AldariaUrl { get; set; }

    [JsonProperty("AldariaEmail")]
    public string? AldariaEmail { get; set; }

    /// <summary>
    /// The default points at localhost port 5004.
    /// </summary>
    [JsonIgnore]
    public IConfiguration DefaultValue =>
        new SimulatorAppEndpointsConfiguration
        {
            AldariaUrl = "https://localhost:5004",
            AldariaEmail = "auto@mail.example"
        };
}
