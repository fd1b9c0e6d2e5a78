/*
 * Form input carrying one required ICCID for a single SIM.
 */
using PrirerenStd.Form.Attributes;

namespace DrariRen.Tool.Parameter;

public class SimIccidParameter
{
    [IfdRequired]
    public string Iccid { get; set; }
}
