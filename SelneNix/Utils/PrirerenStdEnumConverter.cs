/*
 * Maps the MAUI device platform to the shared OperatingSystem enum used when describing the device
 * for terminal registration.
 */
using PrirerenStd.Enums;
using Microsoft.Maui.Devices;

namespace SelneNix.Utils;

public static class PrirerenStdEnumConverter
{
    public static PrirerenStd.Enums.OperatingSystem ConvertToOperatingSystem(DevicePlatform devicePlatform)
    {
        if (devicePlatform == DevicePlatform.Unknown)
        {
            return PrirerenStd.Enums.OperatingSystem.Unknown;
        }

        if (devicePlatform == DevicePlatform.Android)
        {
            return PrirerenStd.Enums.OperatingSystem.Android;
        }

        if (devicePlatform == DevicePlatform.WinUI)
        {
            return PrirerenStd.Enums.OperatingSystem.Windows;
        }

        if (devicePlatform == DevicePlatform.iOS)
        {
            return PrirerenStd.Enums.OperatingSystem.iOS;
        }

        // Mac Catalyst and macOS both report as macOS.
        if (devicePlatform == DevicePlatform.MacCatalyst || devicePlatform == DevicePlatform.macOS)
        {
            return PrirerenStd.Enums.OperatingSystem.macOS;
        }

        // Any platform not matched above, such as tvOS or Tizen, becomes Other.
        return PrirerenStd.Enums.OperatingSystem.Other;
    }
}
