/*
 * Form input: the SIM's ICCID and true to lock, false to unlock.
 */
using PrirerenStd.Form.Attributes;

namespace DrariRen.Tool.Parameter;

public class LockOrUnlockImeiParameter
{
    [IfdRequired]
    public string Iccid { get; set; }
    
    [IfdRequired]
    public bool IsImeiLock { get; set; }
}
