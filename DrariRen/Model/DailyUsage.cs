/*
 * One day's usage entry; Date reads the date text as the current UTC time for "TOTAL", MinValue
 * for null, else DateTime.Parse.
 */
using System;
using Newtonsoft.Json;

namespace DrariRen.Model;

public class DailyUsage
{
    [JsonProperty("date")]
    public string? DateString { get; set; }
    
    public DateTime Date => DateString == "TOTAL" ? DateTime.UtcNow :
        DateString == null ? DateTime.MinValue : DateTime.Parse(DateString);
    
    [JsonProperty("data")]
    public Usage? Usage { get; set; }
}
