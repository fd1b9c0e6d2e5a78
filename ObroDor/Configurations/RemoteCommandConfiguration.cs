/*
 * Base addresses for several remote services, each with scheme, host and port, are read from JSON
 * under names matching the properties, and a default instance points every address at localhost.
 */
using PrirerenStd.Configuration;
using Newtonsoft.Json;

namespace ObroDor.Configurations;

public class RemoteCommandConfiguration : IConfiguration
{
    [JsonIgnore]
    public IConfiguration DefaultValue => new RemoteCommandConfiguration();

    /// <summary>
    /// Each value already includes its scheme and port, so callers need add neither, and the
    /// defaults mix http and https.
    /// </summary>
    [JsonProperty("LabelPrinterRemoteCommandHost")]
    public string LabelPrinterRemoteCommandHost { get; set; } = "http://localhost:6000";
    
    [JsonProperty("InstallationLivenessCheckerRemoteCommandHost")]
    public string InstallationLivenessCheckerRemoteCommandHost { get; set; } = "https://localhost:7245";
    
    [JsonProperty("AlarmServiceRemoteCommandHost")]
    public string AlarmServiceRemoteCommandHost { get; set; } = "https://localhost:7032";
    
    [JsonProperty("VirtualHeatpumpRemoteCommandHost")]
    public string VirtualHeatpumpRemoteCommandHost { get; set; } = "http://localhost:5005";
    
    [JsonProperty("ProvisioningApiUrl")]
    public string ProvisioningApiUrl { get; set; } = "https://localhost:5001";
    
    [JsonProperty("CacheValidatorUrl")]
    public string CacheValidatorUrl { get; set; } = "https://localhost:7284";
}
