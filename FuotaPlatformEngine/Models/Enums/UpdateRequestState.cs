/*
 * Lifecycle states of an update request; manual requests begin in Standby.
 */
namespace FuotaPlatformEngine.Models.Enums;

public enum UpdateRequestState
{
    Standby,
    InProgress,
    DeviceOffline,
    Done,
    Failed,
    Cancelled,
}
