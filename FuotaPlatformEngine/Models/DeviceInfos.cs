/*
 * Embedded device details kept in each UpdateRequest. FuotaController matches requests by
 * Reference, and all three fields are nullable strings stored under short keys.
 */
using PrirerenStdDatabase.Attributes;
using PrirerenStdDatabase.Entity;
using PrirerenStdDatabase.Enums;

namespace FuotaPlatformEngine.Models;

public class DeviceInfos : IdbEmbedded
{
    [IdbProperty("r", SerializationTarget.All)]
    public string? Reference { get; set; }

    [IdbProperty("dn", SerializationTarget.All)]
    public string? DisplayName { get; set; }

    [IdbProperty("fv", SerializationTarget.All)]
    public string? FirmwareVersion { get; set; }
}
