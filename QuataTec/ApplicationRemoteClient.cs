using PrirerenStd.Security.Transaction.RemoteClient;
using SyleTra.Controller.ApplicationForm;
using Newtonsoft.Json;

namespace QuataTec;
/// <summary>
/// Represents a remote client for application client router provider.
/// </summary>
public class ApplicationRemoteClient : TerminalTransactionApiRemoteClient, IApplicationRemoteClient
{
    /// <summary>
    /// Initializes a new instance of the ApplicationRemoteClient class with the specified base URL, terminal ID, and timeout.
    /// </summary>
    /// <param name="baseUrl">The base URL of the application representative API.</param>
    /// <param name="terminalId">The terminal ID.</param>
    /// <param name="timeoutMillisecond">The timeout in milliseconds.</param>
    public ApplicationRemoteClient(string baseUrl, string terminalId, int timeoutMillisecond = 10000) : base(baseUrl, terminalId, timeoutMillisecond) { }

    /// <summary>
    /// Logs in a user with the provided login arguments.
    /// </summary>
    /// <param name="args">The login arguments.</param>
    /// <returns>The login result.</returns>
    public LoginResult Login(LoginArgs args)
    {
        // The arguments are wrapped under an "args" key rather than sent flat, so the body is
        // {"args":{"aeid":...,"e":...,"h":...,"tid":...}}.
        return RequestPost<LoginResult>("Irc/Application/Login", new ApplicationLoginArgs
        {
            Args = args
        });
    }

    /// <summary>
    /// Registers a user with the provided registration arguments.
    /// </summary>
    /// <param name="args">The registration arguments.</param>
    /// <returns>The registration result.</returns>
    public RegisterResult Register(RegisterArgs args)
    {
        // Same "args" envelope as Login; the reply's state is read from key "r", not "s".
        return RequestPost<RegisterResult>("Irc/Application/Register", new ApplicationRegisterArgs
        {
            Args = args
        });
    }

    /// <summary>
    /// Initiates a password reset for the specified user email.
    /// </summary>
    /// <param name="userEmail">The user's email.</param>
    public void ForgotPassword(string userEmail, string applicationEndpointId)
    {
        // No result is read back, so the caller gets nothing to tell whether the email exists.
        RequestPost("Irc/Application/ForgotPassword", new ApplicationForgotPasswordArgs
        {
            UserEmail = userEmail,
            ApplicationEndpointId = applicationEndpointId
        });
    }
}

/// <summary>
/// Represents the login arguments.
/// </summary>
public class ApplicationLoginArgs
{
    /// <summary>
    /// The wire key must stay "args" for both login and register payloads.
    /// </summary>
    [JsonProperty("args")]
    public LoginArgs Args { get; set; }
}

/// <summary>
/// Represents the registration arguments.
/// </summary>
public class ApplicationRegisterArgs
{
    [JsonProperty("args")]
    public RegisterArgs Args { get; set; }
}

/// <summary>
/// Represents the forgot password arguments.
/// </summary>
public class ApplicationForgotPasswordArgs
{
    /// <summary>
    /// Gets or sets the user's email.
    /// </summary>
    [JsonProperty("userEmail")]
    public string UserEmail { get; set; }

    /// <summary>
    /// Unlike the login and register payloads, this one is flat and uses full-word keys instead of
    /// short ones.
    /// </summary>
    [JsonProperty("applicationEndpointId")]
    public string ApplicationEndpointId { get; set; }
}
