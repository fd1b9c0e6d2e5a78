using PrirerenStd.Service.Rbac.Enums;

using Newtonsoft.Json;

namespace SyleTra.Controller.ApplicationForm;

/// <summary>
/// Represents the result of a login operation.
/// </summary>
public class LoginResult
{
    /// <summary>
    /// Gets or sets the authentication result state.
    /// </summary>
    [JsonProperty("s")]
    public AuthenticationResult State { get; set; }

    /// <summary>
    /// Gets the token associated with the login state.
    /// </summary>
    [JsonProperty("t")]
    public string Token { get; set; }

    /// <summary>
    /// Gets or sets the url.
    /// </summary>
    [JsonProperty("url")]
    public string Url { get; set; }
}
