using SyleTra.Controller.ApplicationForm;

namespace QuataTec;
/// <summary>
/// Represents the interface for a remote client that interacts with the application representative API.
/// </summary>
public interface IApplicationRemoteClient
{
    /// <summary>
    /// Logs in a user with the provided login arguments.
    /// </summary>
    /// <param name="args">The login arguments.</param>
    /// <returns>The login result.</returns>
    LoginResult Login(LoginArgs args);

    /// <summary>
    /// Registers a user with the provided registration arguments.
    /// </summary>
    /// <param name="args">The registration arguments.</param>
    /// <returns>The registration result.</returns>
    RegisterResult Register(RegisterArgs args);

    /// <summary>
    /// Initiates the process of resetting the user's password.
    /// </summary>
    /// <param name="userEmail">The email address of the user.</param>
    void ForgotPassword(string userEmail, string applicationEndpointId);
}
