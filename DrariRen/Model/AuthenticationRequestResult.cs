using System;
using Newtonsoft.Json;

namespace DrariRen.Model;

/// <summary>
/// Token response; the lifetime is counted from when this result was built.
/// </summary>
public class AuthenticationRequestResult : BaseRequestResult
{
    [JsonProperty("access_token")] 
    public string Key { get; set; } = null!;

    [JsonProperty("expires_in")]
    public int LifeSpanInSeconds { get; set; }
    
    /// <summary>
    /// Counted from the time this token's own result was built.
    /// </summary>
    public DateTime ExpiryDateTime => RequestDateTime + TimeSpan.FromSeconds(LifeSpanInSeconds);
}
