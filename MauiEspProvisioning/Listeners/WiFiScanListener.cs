namespace MauiEspProvisioning.Listeners;

/// <summary>
/// What is done with the result of a device's Wi-Fi scan: the networks found, or why the scan failed.
/// </summary>
public class WiFiScanListener(Action<List<WiFiAccessPoint>> onWifiListReceived, Action<Exception> onWiFiScanFailed)
{
    public void OnWifiListReceived(List<WiFiAccessPoint> accessPoints) => onWifiListReceived(accessPoints);

    public void OnWiFiScanFailed(Exception exception) => onWiFiScanFailed(exception);
}
