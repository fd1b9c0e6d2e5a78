/*
 * Exposes the device's Android ID, or an empty string when Android returns none.
 */
namespace SelneNix.Platforms;

public static class PrirerenDeviceInfo
{
    public static string Uuid => Android.Provider.Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId) ?? string.Empty;
}
