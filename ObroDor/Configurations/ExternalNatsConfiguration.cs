/*
 * Connection settings for an external NATS server are read from JSON: address and port, token and
 * credentials, replica count, monitoring API address and TLS file paths. The Options property
 * turns only the address, port, token, username and password into a NATS.Client Options object.
 */
using System.Collections.Generic;
using PrirerenStd.Configuration;
using Newtonsoft.Json;
using NATS.Client;

namespace ObroDor.Configurations;

public class ExternalNatsConfiguration : IConfiguration
{
    [JsonIgnore]
    public IConfiguration DefaultValue => new ExternalNatsConfiguration();

    [JsonProperty("Token")]
    public string Token { get; set; } = "";

    [JsonProperty("ExternalReplierScopes")]
    public string? ExternalReplierScopeString { get; set; }

    /// <summary>
    /// JsonIgnore keeps deserialization from ever filling this list, so it stays null until code
    /// sets it.
    /// </summary>
    [JsonIgnore]
    public List<string>? ExternalReplierScopeList { get; set; }

    [JsonProperty("NatsUrl")]
    public string NatsUrl { get; set; } = "nats://localhost";

    [JsonProperty("NatsPort")]
    public int NatsPort { get; set; } = 4228;

    [JsonProperty("ReplicasCount")]
    public int ReplicasCount { get; set; } = 1;

    [JsonProperty("Password")]
    public string? Password { get; set; } = "NatsPassword";

    [JsonProperty("Username")]
    public string? Username { get; set; } = "NatsUsername";

    [JsonProperty("NatsMonitoringApiUrl")]
    public string NatsMonitoringApiUrl { get; set; } = "http://localhost/";

    [JsonProperty("NatsMonitoringApiPort")]
    public int NatsMonitoringApiPort { get; set; } = 8225;

    [JsonProperty("TlsCaPath")]
    public string TlsCaPath { get; set; } = "path";

    [JsonProperty("TlsCertificatePath")]
    public string TlsCertificatePath { get; set; } = "path";

    [JsonProperty("TlsCertificatePassword")]
    public string TlsCertificatePassword { get; set; } = "password";

    [JsonIgnore]
    public Options Options
    {
        get
        {
            // Each read starts again from the library's default options, so a change to any
            // setting above shows up on the next read.
            var options = ConnectionFactory.GetDefaultOptions();
            options.Url = $"{NatsUrl}:{NatsPort}";
            options.Token = Token;
            options.User = Username;
            options.Password = Password;
            return options;
        }
    }
}
