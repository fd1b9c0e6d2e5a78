/*
 * Reads and creates update requests for one device reference, each call opening its own database
 * context and disposing it on return. HasUpdateRequestInProgress counts only requests in the
 * InProgress state, while MakeManualRequest skips the insert when any request for the reference
 * still has no EndDate, whatever its state.
 */
using FuotaPlatformEngine.Models;
using FuotaPlatformEngine.Models.Enums;
using PrirerenStdDatabase.Context;
using PrirerenStdDatabase.Interfaces;
using System;
using System.Linq;

namespace FuotaPlatformEngine.Controller;

public class FuotaController
{
    /// <summary>
    /// Static, so one lock is shared by every controller instance in the process.
    /// </summary>
    private static readonly object _manualRequestLock = new();

    public bool HasUpdateRequestInProgress(string reference)
    {
        using var ctx = IdbContextFactory.Implementation.MakeContext();
        return ctx.QueryCollection<UpdateRequest>().Any(v =>
            v.DeviceInfos.Reference == reference && v.UpdateRequestState == UpdateRequestState.InProgress);
    }

    public void MakeManualRequest(string reference)
    {
        using var ctx = IdbContextFactory.Implementation.MakeContext();
        // The check and the insert are separate queries, so concurrent calls take them one at a time.
        lock (_manualRequestLock)
        {
            // A null EndDate counts as an open request here, so a Standby, InProgress or
            // DeviceOffline request without an end date all block a new manual one.
            if (ctx.QueryCollection<UpdateRequest>()
                .Any(v => v.DeviceInfos.Reference == reference && v.EndDate == null))
                return;

            // Example: reference "A1" gives the display name "A1 (Manual)"; TargetVersion is not
            // set, and the firmware version is recorded as "unknown".
            var request = new UpdateRequest()
            {
                UpdateRequestState = UpdateRequestState.Standby,
                CreationDate = DateTime.UtcNow,
                DeviceInfos = new DeviceInfos()
                {
                    Reference = reference,
                    FirmwareVersion = "unknown",
                    DisplayName = $"{reference} (Manual)",
                },
                ForceStart = true,
            };
            ctx.Insert(request);
        }
    }
}
