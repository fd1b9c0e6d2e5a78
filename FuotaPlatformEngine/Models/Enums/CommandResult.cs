/*
 * Outcome of a command: success, failure, or no reply received.
 */
namespace FuotaPlatformEngine.Models.Enums;

public enum CommandResult
{
    Success,
    Fail,
    NoResponse,
}
