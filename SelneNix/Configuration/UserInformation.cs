using Newtonsoft.Json;
using PrirerenStd.Configuration;

namespace SelneNix.Configuration;

/// <summary>
/// The signed-in user's session: mail, token and the URL of the application to open with it.
/// </summary>
public class UserInformation : IConfiguration
{
    [JsonIgnore]
    public IConfiguration DefaultValue => new UserInformation();

    public string? Mail { get; set; }

    public string? Token { get; set; }

    public string? ApplicationUrl { get; set; }
}
