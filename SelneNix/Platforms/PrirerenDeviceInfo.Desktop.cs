// Stands in, on plain net10.0, for the Android-only Platforms/PrirerenDeviceInfo.cs (the device's secure id):
// the host that runs the app sets the id, as the phone would give it.
namespace SelneNix.Platforms;

public static class PrirerenDeviceInfo
{
    public static string Uuid { get; set; } = string.Empty;
}
