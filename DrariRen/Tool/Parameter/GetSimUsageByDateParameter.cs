/*
 * Form input for a usage-by-date query; no check here that the end date is not before the start.
 */
using System;
using PrirerenStd.Form.Attributes;

namespace DrariRen.Tool.Parameter;

public class GetSimUsageByDateParameter
{
    [IfdRequired]
    public string Iccid { get; set; }
        
    [IfdRequired, IfdDate("dd/MM/yyyy")]
    public DateTime StartDate { get; set; }
        
    [IfdRequired, IfdDate("dd/MM/yyyy")]
    public DateTime EndDate { get; set; }
}
