/*
 * Holds the URL and email used to build the Ingeli application endpoint; DefaultValue returns a
 * new instance pointing at a localhost URL with a fixed sender address.
 */
using PrirerenStd.Configuration;
using Newtonsoft.Json;

namespace FuotaPlatformEngine.Configuration;

public class FuotaPlatformAppEndpointsConfiguration : IConfiguration
{
    [JsonProperty("IngeliUrl")]
    public string IngeliUrl { get; set; }

    [JsonProperty("IngeliEmail")]
    public string IngeliEmail { get; set; }

    [JsonIgnore]
    public IConfiguration DefaultValue => new FuotaPlatformAppEndpointsConfiguration()
    {
        IngeliUrl = "https://localhost:7081",
        IngeliEmail = "auto@fuota.example",
    };
}
