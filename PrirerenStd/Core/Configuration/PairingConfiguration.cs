namespace PrirerenStd.Configuration
{
    using Newtonsoft.Json;

    /// <summary>
    /// Where a phone reports the gateways it paired over Bluetooth.
    /// </summary>
    public class BlePairingConfiguration : IConfiguration
    {
        [JsonIgnore]
        public IConfiguration DefaultValue => new BlePairingConfiguration();

        public string BlePairingUrl { get; set; } = string.Empty;
    }

    /// <summary>
    /// The token a phone reports its pairings with.
    /// </summary>
    public class PairingAccessTokenConfiguration : IConfiguration
    {
        [JsonIgnore]
        public IConfiguration DefaultValue => new PairingAccessTokenConfiguration();

        public string Token { get; set; } = string.Empty;
    }
}
