// Stand-in of the phone that hosts the app. On a phone, MAUI's platform code gives Microsoft.Maui.Devices.DeviceInfo
// its implementation and Android gives the device's secure id (SelneNix.Platforms.PrirerenDeviceInfo.Uuid); plain
// net10.0 has neither, so a host installs this device instead.
using System.Reflection;
using Microsoft.Maui.Devices;
using SelneNix.Platforms;

namespace PhoneDevice;

public sealed class PhoneDeviceInfo : IDeviceInfo
{
    public string Model => "StandInPhone";

    public string Manufacturer => "StandIn";

    public string Name => "phone";

    public Version Version { get; } = new(14, 0);

    public string VersionString => Version.ToString();

    public DevicePlatform Platform => DevicePlatform.Android;

    public DeviceIdiom Idiom => DeviceIdiom.Phone;

    public DeviceType DeviceType => DeviceType.Physical;

    /// <summary>
    /// Makes this the device that DeviceInfo reports (through DeviceInfo's own SetCurrent, which MAUI keeps
    /// internal to its platform code) and gives the device its id.
    /// </summary>
    public void Install(string uuid)
    {
        typeof(DeviceInfo).GetMethod("SetCurrent", BindingFlags.Static | BindingFlags.NonPublic)!.Invoke(null, [this]);
        PrirerenDeviceInfo.Uuid = uuid;
    }
}
