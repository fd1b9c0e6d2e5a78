/*
 * Gathers optional callbacks for EspDevice's provisioning and internet check into one object, and
 * each method does nothing when its callback was not given. EspDevice calls them on the main
 * thread, in step order: session, credentials sent, applied, then the final outcome; a failed step
 * ends the run.
 */
using PrirerenStd.Provisioning.Models;

namespace MauiEspProvisioning.Listeners;

/// <summary>
/// What is done at each step of a provisioning (session, credentials sent, applied, the device's Wi-Fi status) and of
/// the device's internet check; a step not given is ignored.
/// </summary>
public class ProvisionListener(
    Action<Exception>? createSessionFailed = null,
    Action? wifiConfigSent = null,
    Action<Exception>? wifiConfigFailed = null,
    Action? wifiConfigApplied = null,
    Action<Exception>? wifiConfigApplyFailed = null,
    Action<ProvisionFailureReason>? provisioningFailedFromDevice = null,
    Action? deviceProvisioningSuccess = null,
    Action<Exception>? onProvisioningFailed = null,
    Action<InternetVerificationStatus>? internetVerificationFailure = null,
    Action<InternetVerificationStatus>? internetVerificationSuccess = null)
{
    public void CreateSessionFailed(Exception exception) => createSessionFailed?.Invoke(exception);

    public void WifiConfigSent() => wifiConfigSent?.Invoke();

    public void WifiConfigFailed(Exception exception) => wifiConfigFailed?.Invoke(exception);

    public void WifiConfigApplied() => wifiConfigApplied?.Invoke();

    public void WifiConfigApplyFailed(Exception exception) => wifiConfigApplyFailed?.Invoke(exception);

    /// <summary>
    /// Gets DeviceDisconnected, AuthFailed, NetworkNotFound or Unknown, taken from the device's
    /// last Wi-Fi status.
    /// </summary>
    public void ProvisioningFailedFromDevice(ProvisionFailureReason reason) => provisioningFailedFromDevice?.Invoke(reason);

    public void DeviceProvisioningSuccess() => deviceProvisioningSuccess?.Invoke();

    /// <summary>
    /// Called only when reading the Wi-Fi status fails while it is polled.
    /// </summary>
    public void OnProvisioningFailed(Exception exception) => onProvisioningFailed?.Invoke(exception);

    /// <summary>
    /// Gets every status but Success, BluetoothCommunicationFailure included when the exchange or
    /// its parsing failed.
    /// </summary>
    public void InternetVerificationFailure(InternetVerificationStatus status) => internetVerificationFailure?.Invoke(status);

    public void InternetVerificationSuccess(InternetVerificationStatus status) => internetVerificationSuccess?.Invoke(status);
}
