using Espressif;

namespace MauiEspProvisioning.ViewModels;

/// <summary>
/// A row of the Wi-Fi list: the network's name, a lock when it needs a password, and its signal's colour.
/// </summary>
public class WiFiAccessPointViewModel
{
    public string Ssid { get; init; } = string.Empty;

    public int Rssi { get; init; }

    public bool IsSecured { get; init; }

    /// <summary>
    /// Green from -67 dBm (good), orange from -80 dBm (fair), red below.
    /// </summary>
    public Color WifiSignalStrengthColor => Rssi >= -67 ? Colors.Green : Rssi >= -80 ? Colors.Orange : Colors.Red;

    public static WiFiAccessPointViewModel FromModel(WiFiAccessPoint accessPoint) => new()
    {
        Ssid = accessPoint.Ssid,
        Rssi = accessPoint.Rssi,
        IsSecured = accessPoint.Security != WifiAuthMode.Open,
    };
}
