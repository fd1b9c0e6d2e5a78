/*
 * Identifies which provider a stored SIM card belongs to.
 */
namespace DrariRen.Enum
{
    public enum Mvno
    {
        Unknown,
        Once,
        Mock
    }
}
