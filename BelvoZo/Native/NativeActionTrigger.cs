/*
 * Holds two string constants, PairingBle and RateApp, each equal to its name.
 */
namespace BelvoZo.Native;

public class NativeActionTrigger
{
    public const string PairingBle = "PairingBle";

    public const string RateApp = "RateApp";
}
