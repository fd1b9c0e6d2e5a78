/*
 * A stored, revisioned entity that holds the auto-update settings. It keeps an enable flag, the
 * target firmware version, a download link, a limit on simultaneous updates, a refresh flag, and
 * lists of authorized and unauthorized device references. Each setting is stored under a short
 * key.
 */
using PrirerenStdDatabase.Attributes;
using PrirerenStdDatabase.Entity;
using PrirerenStdDatabase.Enums;

namespace FuotaPlatformEngine.Models;

public class FuotaContext : IdbRevisionEntity
{
    [IdbProperty("aue", SerializationTarget.All)]
    public bool IsAutoUpdateEnabled { get; set; }

    [IdbProperty("tfv", SerializationTarget.All)]
    public string? TargetFirmwareVersion { get; set; }

    [IdbProperty("fdl", SerializationTarget.All)]
    public string? FirmwareDownloadLink { get; set; }

    /// <summary>
    /// No range is set; zero or negative values are not guarded here.
    /// </summary>
    [IdbProperty("msu", SerializationTarget.All)]
    public int MaxSimultaneousUpdates { get; set; }

    [IdbProperty("nr", SerializationTarget.All)]
    public bool NeedRefresh { get; set; }

    /// <summary>
    /// Both lists start empty rather than null on a new instance.
    /// </summary>
    [IdbProperty("ar", SerializationTarget.All)]
    public List<string> AuthorizedReferences { get; set; } = new();

    [IdbProperty("ur", SerializationTarget.All)]
    public List<string> UnauthorizedReferences { get; set; } = new();
}
