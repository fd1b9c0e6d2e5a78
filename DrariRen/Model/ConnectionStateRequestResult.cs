/*
 * Connection-state response: status text and location come from JSON, and Status turns that text
 * into the SimStatus enum.
 */
using DrariRen.Enum;
using Newtonsoft.Json;

namespace DrariRen.Model;

public class ConnectionStateRequestResult : BaseRequestResult
{
    [JsonProperty("status")] 
    public string? SimStatusString { get; set; }
    public SimStatus Status
    {
        get
        {
            // Matching is exact and case-sensitive, so null, "online" or any other text gives
            // Unknown.
            return SimStatusString switch
            {
                "OFFLINE" => SimStatus.Offline,
                "ONLINE" => SimStatus.Online,
                "ATTACHED" => SimStatus.Attached,
                _ => SimStatus.Unknown
            };
        }
    }

    [JsonProperty("location")] 
    public SimLocation? Location { get; set; }
}
