/*
 * A stored, revisioned record of one firmware update for one device. It tracks the dates, the
 * state, a retry count, the start and cancel flags, the target version, the device details and a
 * log of action results. MakeManualRequest adds no new request for a reference while one with a
 * null EndDate exists.
 */
using FuotaPlatformEngine.Models.Enums;
using PrirerenStdDatabase.Attributes;
using PrirerenStdDatabase.Entity;
using PrirerenStdDatabase.Enums;

namespace FuotaPlatformEngine.Models;

public class UpdateRequest : IdbRevisionEntity
{
    [IdbProperty("cd", SerializationTarget.All)]
    public DateTime CreationDate { get; set; }

    [IdbProperty("sd", SerializationTarget.All)]
    public DateTime? StartDate { get; set; }

    /// <summary>
    /// Null means the request is still open for MakeManualRequest, regardless of
    /// UpdateRequestState.
    /// </summary>
    [IdbProperty("ed", SerializationTarget.All)]
    public DateTime? EndDate { get; set; }

    [IdbProperty("s", SerializationTarget.All)]
    public UpdateRequestState UpdateRequestState { get; set; }

    [IdbProperty("tuc", SerializationTarget.All)]
    public int TryUpdateCount { get; set; }

    [IdbProperty("f", SerializationTarget.All)]
    public bool ForceStart { get; set; }

    [IdbProperty("cr", SerializationTarget.All)]
    public bool CancellationRequested { get; set; }

    /// <summary>
    /// MakeManualRequest does not set this, so manual requests leave it null.
    /// </summary>
    [IdbProperty("tv", SerializationTarget.All)]
    public string TargetVersion { get; set; }

    /// <summary>
    /// Initialized so that a new request always has a DeviceInfos to query by Reference.
    /// </summary>
    [IdbProperty("di", SerializationTarget.All)]
    public DeviceInfos DeviceInfos { get; set; } = new();

    [IdbProperty("aer", SerializationTarget.All)]
    public List<ActionExecutionResult> ActionExecutionResults { get; set; } = new();
}
