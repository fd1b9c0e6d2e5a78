/*
 * Form input holding the ICCID of a SIM and its new label.
 */
using PrirerenStd.Form.Attributes;

namespace DrariRen.Tool.Parameter;

public class SetSimLabelParameter
{
    [IfdRequired]
    public string Iccid { get; set; }
    
    [IfdRequired]
    public string Label { get; set; }
}
