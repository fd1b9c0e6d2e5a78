using PrirerenStd.Service.Rbac.Enums;

using Newtonsoft.Json;

namespace SyleTra.Controller.ApplicationForm;


/// <summary>
/// Represents the result of a registration operation.
/// </summary>
public class RegisterResult
{
    /// <summary>
    /// Gets or sets the token associated with the registration.
    /// </summary>
    [JsonProperty("t")]
    public string Token { get; set; }

    /// <summary>
    /// Gets or sets the url.
    /// </summary>
    [JsonProperty("url")]
    public string Url { get; set; }

    /// <summary>
    /// Gets or sets the state of the registration result.
    /// </summary>
    [JsonProperty("r")]
    public RegisterResultState State { get; set; }
}
