namespace SelneNix.Platforms.Permissions;

/// <summary>
/// The Bluetooth permissions the provisioning asks for (on Android: scan and connect). Its status and the user's answer
/// come from the platform that hosts the app.
/// </summary>
public class BlueToothPermissions : Microsoft.Maui.ApplicationModel.Permissions.BasePlatformPermission
{
}
