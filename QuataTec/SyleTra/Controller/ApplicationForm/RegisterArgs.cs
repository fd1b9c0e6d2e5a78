using Newtonsoft.Json;

namespace SyleTra.Controller.ApplicationForm;

/// <summary>
/// Represents the arguments required for user registration.
/// </summary>
public class RegisterArgs
{
    /// <summary>
    /// Gets or sets the email address.
    /// </summary>
    [JsonProperty("e")]
    public string Email { get; set; }

    /// <summary>
    /// Gets or sets the password hash.
    /// </summary>
    [JsonProperty("ph")]
    public string PasswordHash { get; set; }

    /// <summary>
    /// Gets or sets the language.
    /// </summary>
    [JsonProperty("l")]
    public string Language { get; set; }

    /// <summary>
    /// Gets or sets the application endpoint ID.
    /// </summary>
    [JsonProperty("aeid")]
    public string ApplicationEndpointId { get; set; }

    /// <summary>
    /// Gets or sets the terminal ID.
    /// </summary>
    [JsonProperty("tid")]
    public string TerminalId { get; set; }
}
