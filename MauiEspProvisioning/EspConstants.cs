namespace MauiEspProvisioning;

/// <summary>
/// The names of Espressif's provisioning library.
/// </summary>
public static class EspConstants
{
    public enum TransportType
    {
        TRANSPORT_BLE,
        TRANSPORT_SOFTAP,
    }

    /// <summary>
    /// The security scheme of the session, as numbered by protocomm (the sec_ver the device tells).
    /// </summary>
    public enum SecurityType
    {
        SECURITY_0,
        SECURITY_1,
        SECURITY_2,
    }
}

/// <summary>
/// Why a device could not join the Wi-Fi network it was given.
/// </summary>
public enum ProvisionFailureReason
{
    AuthFailed,
    NetworkNotFound,
    DeviceDisconnected,
    Unknown,
}

/// <summary>
/// The app's context, which Espressif's library takes on Android; nothing is needed from it here.
/// </summary>
public class EspContext
{
}
