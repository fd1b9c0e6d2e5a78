using Newtonsoft.Json;

namespace SyleTra.Controller.ApplicationForm;

/// <summary>
/// Represents the arguments for logging into an application.
/// </summary>
public class LoginArgs
{
    /// <summary>
    /// Gets or sets the application endpoint ID.
    /// </summary>
    [JsonProperty("aeid")]
    public string ApplicationEndpointId { get; set; }

    /// <summary>
    /// Gets or sets the email address.
    /// </summary>
    [JsonProperty("e")]
    public string Email { get; set; }

    /// <summary>
    /// Gets or sets the password hash.
    /// </summary>
    [JsonProperty("h")]
    public string PasswordHash { get; set; }

    /// <summary>
    /// Gets or sets the terminal ID.
    /// </summary>
    [JsonProperty("tid")]
    public string TerminalId { get; set; }
}
