using Newtonsoft.Json;

namespace ObroDor.Models;

/// <summary>
/// The "nats" claim of a user JWT: its permissions, with no limit on subscriptions, data or payload.
/// </summary>
public class NatsInformation
{
    [JsonProperty("pub", NullValueHandling = NullValueHandling.Ignore)]
    public PermissionSet? PublishPermissions { get; set; }

    [JsonProperty("sub", NullValueHandling = NullValueHandling.Ignore)]
    public PermissionSet? SubscribePermissions { get; set; }

    [JsonProperty("subs")] public long Subscriptions => -1;

    [JsonProperty("data")] public long Data => -1;

    [JsonProperty("payload")] public long Payload => -1;

    [JsonProperty("type")] public string Type => "user";

    [JsonProperty("version")] public int Version => 2;
}
