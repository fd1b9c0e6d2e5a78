namespace PrirerenStd.Provisioning.Models
{
    using System;

    using Newtonsoft.Json;

    /// <summary>
    /// What a gateway found when it checked its internet access after its Wi-Fi provisioning: Success alone when all
    /// went well, else the failures found (flags); Unknown when nothing came back.
    /// </summary>
    [Flags]
    public enum InternetVerificationStatus
    {
        Unknown = 0,
        Success = 1,
        BluetoothCommunicationFailure = 2,
        HttpRequestError = 4,
        InternalError = 8,
        MqttCommunicationError = 16,
        NtpError = 32,
    }

    /// <summary>
    /// The last Bluetooth pairing of a gateway, as a phone reports it with its pairing access token.
    /// </summary>
    public class LastBlePairing
    {
        [JsonProperty("t")]
        public string Token { get; set; }

        [JsonProperty("sn")]
        public string GatewaySerialNumber { get; set; }

        [JsonProperty("s")]
        public InternetVerificationStatus Status { get; set; }

        /// <summary>
        /// The signal strength (dBm) of the Wi-Fi network the gateway was given.
        /// </summary>
        [JsonProperty("rssi")]
        public int Rssi { get; set; }
    }
}
