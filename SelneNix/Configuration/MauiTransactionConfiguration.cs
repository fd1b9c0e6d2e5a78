using Newtonsoft.Json;
using PrirerenStd.Configuration;

namespace SelneNix.Configuration;

/// <summary>
/// Where the app signs its users in: the sign-in service's URL, the application endpoint, and the salts
/// the password is hashed with before it leaves the phone.
/// </summary>
public class MauiTransactionConfiguration : IConfiguration
{
    [JsonIgnore]
    public IConfiguration DefaultValue => new MauiTransactionConfiguration();

    public string? ApplicationAuthenticationUrl { get; set; }

    public string? ApplicationEndpointId { get; set; }

    public bool AllowPublicRegister { get; set; }

    public string PreSalt { get; set; } = string.Empty;

    public string PostSalt { get; set; } = string.Empty;
}
