/*
 * SIM details from the API, deserialized with Newtonsoft.Json: identifiers, IMEI lock flag,
 * status, activation date, IP address, data and SMS quotas, and label. The HTTP fields inherited
 * from BaseRequestResult are filled in by OnceProvider after deserialization, not by JSON.
 */
using System;
using Newtonsoft.Json;

namespace DrariRen.Model;

[JsonObject]
public class GetSimInformationRequestResult : BaseRequestResult
{
    /// <summary>
    /// Has no JSON source in list calls: OnceProvider copies the x-total-count header value onto
    /// every row, so each row of one page holds the same total.
    /// </summary>
    [JsonProperty("total_sim_count")]
    public int? TotalSimCount { get; set; }
    
    [JsonProperty("iccid")]
    public string? Iccid { get; set; }
        
    [JsonProperty("imsi")]
    public string? Imsi { get; set; }
        
    [JsonProperty("msisdn")]
    public string? Msisdn { get; set; }
        
    [JsonProperty("imei")]
    public string? Imei { get; set; }
        
    [JsonProperty("imei_lock")]
    public bool? ImeiLock { get; set; }
    
    [JsonProperty("status")]
    public string? Status { get; set; }
        
    [JsonProperty("activation_date")]
    public DateTime? ActivationDate { get; set; }
        
    [JsonProperty("ip_address")]
    public string? IpAddress { get; set; }
        
    [JsonProperty("current_quota")]
    public int? CurrentQuota { get; set; }
        
    [JsonProperty("quota_status")]
    public QuotaStatus? QuotaStatus { get; set; }
        
    [JsonProperty("current_quota_SMS")]
    public int? CurrentQuotaSms { get; set; }
        
    [JsonProperty("quota_status_SMS")]
    public QuotaStatusSms? QuotaStatusSms { get; set; }
    
    [JsonProperty("label")]
    public string? Label { get; set; }
}
