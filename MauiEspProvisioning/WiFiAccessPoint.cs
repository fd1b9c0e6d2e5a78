using Espressif;

namespace MauiEspProvisioning;

/// <summary>
/// A Wi-Fi network a device found in its scan.
/// </summary>
public class WiFiAccessPoint
{
    public string Ssid { get; set; } = string.Empty;

    /// <summary>
    /// The signal strength, in dBm.
    /// </summary>
    public int Rssi { get; set; }

    public WifiAuthMode Security { get; set; }
}
