/*
 * Holds a base URL and a sender email for each of six apps, read and written by Newtonsoft.Json.
 * It implements IConfiguration and offers a DefaultValue instance that sets all twelve properties.
 */
using PrirerenStd.Configuration;
using Newtonsoft.Json;

namespace BelvoZo.Configuration;

public class UserAppEndpointsConfiguration : IConfiguration
{
    #region Norvera
    /// <summary>
    /// Explicit JsonProperty names fix the JSON keys, so renaming a property in code does not
    /// change the key it reads or writes.
    /// </summary>
    [JsonProperty("NorveraUrl")]
    public string NorveraUrl { get; set; }

    [JsonProperty("NorveraEmail")]
    public string NorveraEmail { get; set; }

    #endregion

    #region Aldaria
    [JsonProperty("AldariaUrl")]
    public string AldariaUrl { get; set; }

    [JsonProperty("AldariaEmail")]
    public string AldariaEmail { get; set; }
    #endregion

    #region LorbemexConnect
    [JsonProperty("LorbemexConnectUrl")]
    public string LorbemexConnectUrl { get; set; }

    [JsonProperty("LorbemexConnectEmail")]
    public string LorbemexConnectEmail { get; set; }
    #endregion

    #region SolleFen
    [JsonProperty("SolleFenUrl")]
    public string SolleFenUrl { get; set; }

    [JsonProperty("SolleFenEmail")]
    public string SolleFenEmail { get; set; }
    #endregion

    #region Velviria
    [JsonProperty("VelviriaUrl")]
    public string VelviriaUrl { get; set; }

    [JsonProperty("VelviriaEmail")]
    public string VelviriaEmail { get; set; }
    #endregion

    #region CynoLio
    [JsonProperty("CynoLioUrl")]
    public string CynoLioUrl { get; set; }

    [JsonProperty("CynoLioEmail")]
    public string CynoLioEmail { get; set; }
    #endregion

    /// <summary>
    /// JsonIgnore keeps DefaultValue out of serialized output. The expression body builds a new
    /// instance on every read, so changing one returned default does not affect later reads. All
    /// six URLs point to the same local port, and all six emails share one sender address.
    /// </summary>
    [JsonIgnore]
    public IConfiguration DefaultValue => new UserAppEndpointsConfiguration() { 
        
        NorveraUrl = "https://localhost:5001",
        AldariaUrl = "https://localhost:5001",
        LorbemexConnectUrl = "https://localhost:5001",
        SolleFenUrl = "https://localhost:5001",
        VelviriaUrl = "https://localhost:5001",
        CynoLioUrl = "https://localhost:5001",

        NorveraEmail = "auto@sender.example",
        AldariaEmail = "auto@sender.example",
        LorbemexConnectEmail = "auto@sender.example",
        SolleFenEmail = "auto@sender.example",
        VelviriaEmail = "auto@sender.example",
        CynoLioEmail = "auto@sender.example",
    };
}
