/*
 * Connection state of a SIM card, with Unknown as default.
 */
namespace DrariRen.Enum
{
    public enum SimStatus
    {
        Unknown,
        Offline,
        Online,
        Attached,
    }
}
