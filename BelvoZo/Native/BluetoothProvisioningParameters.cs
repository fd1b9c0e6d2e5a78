/*
 * Carries a gateway serial number and an internet-check flag as JSON, with methods to write itself
 * to a JSON string and read one back.
 */
namespace BelvoZo.Native;

using PrirerenStd.Serialization.Json;
using Newtonsoft.Json;

public class BluetoothProvisioningParameters
{
    /// <summary>
    /// JsonProperty pins the JSON keys, so renaming a property leaves the key on the wire
    /// unchanged.
    /// </summary>
    [JsonProperty("GatewaySerialNumber")]
    public string? GatewaySerialNumber { get; set; }

    [JsonProperty("IsInternetCheckNeeded")]
    public bool IsInternetCheckNeeded { get; set; }

    public string ToJsonString()
    {
        return new JsonSerializer<BluetoothProvisioningParameters>().ToJsonString(this, false);
    }

    public static BluetoothProvisioningParameters FromJsonString(string json)
    {
        return new JsonSerializer<BluetoothProvisioningParameters>().FromJsonString(json)!;
    }
}
