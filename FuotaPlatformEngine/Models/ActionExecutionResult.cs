/*
 * An embedded record of one executed action with its date, name and result text, stored under the
 * short keys "d", "n" and "r".
 */
using PrirerenStdDatabase.Attributes;
using PrirerenStdDatabase.Entity;
using PrirerenStdDatabase.Enums;

namespace FuotaPlatformEngine.Models;

public class ActionExecutionResult : IdbEmbedded
{
    [IdbProperty("d", SerializationTarget.All)]
    public DateTime Date { get; set; }

    [IdbProperty("n",SerializationTarget.All)]
    public string? Name { get; set; }

    [IdbProperty("r", SerializationTarget.All)]
    public string? Result { get; set; }
}
