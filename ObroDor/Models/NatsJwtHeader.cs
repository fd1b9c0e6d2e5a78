using Newtonsoft.Json;

namespace ObroDor.Models;

/// <summary>
/// Header of a NATS JWT: signed with an ed25519 nkey.
/// </summary>
public class NatsJwtHeader
{
    [JsonProperty("typ")] public string Type { get; set; } = "JWT";

    [JsonProperty("alg")] public string Algorithm { get; set; } = "ed25519-nkey";
}
