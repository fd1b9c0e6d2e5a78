/*
 * Runs the account flows of the app (auto-login check, login, registration, password reset and
 * logout) against the remote authentication service, keeping the result in UserInformation
 * configuration. Every remote flow first makes sure the terminal is registered, builds a client
 * bound to the terminal ID, and calls the service once. If that call throws, the terminal is
 * registered again and the call repeated once. Public Try methods turn any exception into a
 * failure tuple, so callers get (success, message) and never an exception.
 */
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using PrirerenStd.Configuration;
using PrirerenStd.Service.Rbac.Enums;
using SyleTra.Controller.ApplicationForm;
using QuataTec;
using SelneNix.Configuration;

namespace SelneNix.Services;

public class BlazorApplicationService
{
    private static readonly Lazy<BlazorApplicationService> _instance =
        new(() => new BlazorApplicationService());

    private BlazorApplicationService()
    { }

    public static BlazorApplicationService Instance => _instance.Value;

    /// <summary>
    /// Registers the terminal only when the stored terminal data is invalid; a valid record skips
    /// the network call, and auto-login then needs both a stored token and application URL.
    /// </summary>
    public bool CanAutoLogin()
    {
        try
        {
            if (ConfigurationProvider.Instance.GetConfiguration<TerminalTransactionConfiguration>().IsValid() == false
                && TerminalService.Instance.TryRegister() == false)
            {
                return false;
            }

            TerminalService.Instance.LoadCurrentTerminal();

            var userInfo = ConfigurationProvider.Instance.GetConfiguration<UserInformation>();

            // Any exception, including one from registration, is written to the console and
            // reported as no auto-login.
            return !string.IsNullOrWhiteSpace(userInfo?.Token)
                && !string.IsNullOrWhiteSpace(userInfo.ApplicationUrl);
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex);
            return false;
        }
    }

    /// <summary>
    /// Returns (false, "Fail : " plus the exception message) when anything inside Login throws,
    /// including a repeated failure of registration.
    /// </summary>
    public (bool success, string message) TryLogin(string mail, string password)
    {
        try
        {
            return Login(mail, password);
        }
        catch (Exception ex)
        {
            return (false, $"Fail : {ex.Message}");
        }
    }

    private (bool success, string message) Login(string mail, string password)
    {
        mail = mail.Trim().ToLowerInvariant();

        var terminalInfo = ConfigurationProvider.Instance.GetConfiguration<TerminalTransactionConfiguration>();
        if (terminalInfo.IsValid() == false && TerminalService.Instance.TryRegister() == false)
        {
            return (false, $"Terminal not registered");
        }

        var mauiTransactionConfiguration = ConfigurationProvider.Instance.GetConfiguration<MauiTransactionConfiguration>();
        if (mauiTransactionConfiguration?.ApplicationAuthenticationUrl is null)
        {
            return (false, $"ApplicationAuthenticationUrl not defined");
        }

        var client = ApplicationRemoteClientFactory.MakeRemoteClient(mauiTransactionConfiguration.ApplicationAuthenticationUrl, terminalInfo.TerminalId);

        // A thrown call triggers a new terminal registration and exactly one repeat; the repeat's
        // outcome decides the result and its success flag is not checked separately.
        var (result, invokeSucceeded, errorMessage) = InvokeLogin();
        if (invokeSucceeded == false)
        {
            if (TerminalService.Instance.TryRegister() == false)
            {
                return (false, $"Terminal not registered");
            }

            (result, _, errorMessage) = InvokeLogin();
        }

        // When the repeat also throws, result is null and the message reads "State '', " followed
        // by the exception text; a returned non-success state gives an empty error text.
        if (result?.State != AuthenticationResult.Success)
        {
            return (false, $"State '{result?.State}', {errorMessage}");
        }

        // Only a successful login overwrites the stored mail, URL and token and saves them, which
        // lets CanAutoLogin succeed on the next start.
        var userInfo = ConfigurationProvider.Instance.GetConfiguration<UserInformation>();
        userInfo.Mail = mail;
        userInfo.ApplicationUrl = result.Url;
        userInfo.Token = result.Token;
        ConfigurationProvider.Instance.SaveConfiguration<UserInformation>();
        return (true, "success");

        (LoginResult?, bool, string) InvokeLogin()
        {
            LoginResult? result;
            try
            {
                result = client.Login(new LoginArgs
                {
                    TerminalId = terminalInfo.TerminalId,
                    Email = mail,
                    ApplicationEndpointId = mauiTransactionConfiguration.ApplicationEndpointId,
                    PasswordHash = HashPassword(password)
                });
            }
            catch (Exception ex)
            {
                return (null, false, ex.Message);
            }

            return (result, true, string.Empty);
        }
    }

    /// <summary>
    /// Clears just the token, so the stored mail and URL remain but CanAutoLogin returns false
    /// afterwards.
    /// </summary>
    public void Logout()
    {
        var userInfo = ConfigurationProvider.Instance.GetConfiguration<UserInformation>();
        userInfo.Token = null;
        ConfigurationProvider.Instance.SaveConfiguration<UserInformation>();
    }

    public (bool success, string message) TryRegister(string mail, string password)
    {
        try
        {
            return Register(mail, password);
        }
        catch (Exception ex)
        {
            return (false, $"Fail : {ex.Message}");
        }
    }

    /// <summary>
    /// Follows the same steps as Login and on success stores the same user data, so a new account
    /// is logged in at once.
    /// </summary>
    private (bool success, string message) Register(string mail, string password)
    {
        mail = mail.Trim().ToLowerInvariant();

        var terminalInfo = ConfigurationProvider.Instance.GetConfiguration<TerminalTransactionConfiguration>();
        if (terminalInfo.IsValid() == false && TerminalService.Instance.TryRegister() == false)
        {
            return (false, $"Terminal not registered");
        }

        var mauiTransactionConfiguration = ConfigurationProvider.Instance.GetConfiguration<MauiTransactionConfiguration>();
        if (mauiTransactionConfiguration?.ApplicationAuthenticationUrl is null)
        {
            return (false, $"ApplicationAuthenticationUrl not defined");
        }

        var client = ApplicationRemoteClientFactory.MakeRemoteClient(mauiTransactionConfiguration.ApplicationAuthenticationUrl, terminalInfo.TerminalId);

        var (result, invokeSucceeded, errorMessage) = InvokeRegister();
        if (invokeSucceeded == false)
        {
            if (TerminalService.Instance.TryRegister() == false)
            {
                return (false, $"Terminal not registered");
            }

            (result, _, errorMessage) = InvokeRegister();
        }

        if (result?.State != RegisterResultState.Success)
        {
            return (false, $"State '{result?.State}', {errorMessage}");
        }

        var userInfo = ConfigurationProvider.Instance.GetConfiguration<UserInformation>();
        userInfo.Mail = mail;
        userInfo.ApplicationUrl = result.Url;
        userInfo.Token = result.Token;
        ConfigurationProvider.Instance.SaveConfiguration<UserInformation>();
        return (true, "success");

        (RegisterResult?, bool, string) InvokeRegister()
        {
            RegisterResult? result;
            try
            {
                // The language is the two-letter code of the current culture, for example "de" for
                // de-AT.
                result = client.Register(new RegisterArgs
                {
                    ApplicationEndpointId = mauiTransactionConfiguration.ApplicationEndpointId,
                    Email = mail,
                    Language = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName,
                    PasswordHash = HashPassword(password),
                    TerminalId = terminalInfo.TerminalId
                });
            }
            catch (Exception ex)
            {
                return (null, false, ex.Message);
            }

            return (result, true, string.Empty);
        }
    }

    public (bool success, string message) TrySendResetPassword(string mail)
    {
        try
        {
            return SendResetPassword(mail);
        }
        catch (Exception ex)
        {
            return (false, $"Fail : {ex.Message}");
        }
    }

    /// <summary>
    /// Unlike login and registration, this also requires the endpoint ID, because it is passed
    /// straight to the reset call.
    /// </summary>
    private (bool success, string message) SendResetPassword(string mail)
    {
        mail = mail.Trim().ToLowerInvariant();

        var terminalInfo = ConfigurationProvider.Instance.GetConfiguration<TerminalTransactionConfiguration>();
        if (terminalInfo.IsValid() == false && TerminalService.Instance.TryRegister() == false)
        {
            return (false, $"Terminal not registered");
        }

        var mauiTransactionConfiguration = ConfigurationProvider.Instance.GetConfiguration<MauiTransactionConfiguration>();
        if (mauiTransactionConfiguration?.ApplicationAuthenticationUrl == null
            || mauiTransactionConfiguration.ApplicationEndpointId == null)
        {
            return (false, $"ApplicationAuthenticationUrl or ApplicationEndpointId not defined");
        }

        var client = ApplicationRemoteClientFactory.MakeRemoteClient(mauiTransactionConfiguration.ApplicationAuthenticationUrl, terminalInfo.TerminalId);

        var (invokeSucceeded, errorMessage) = InvokeForgotPassword();
        if (invokeSucceeded == false)
        {
            if (TerminalService.Instance.TryRegister() == false)
            {
                return (false, $"Terminal not registered");
            }

            (invokeSucceeded, errorMessage) = InvokeForgotPassword();
            if (invokeSucceeded == false)
            {
                // After a second failure the raw exception message is returned, without the State
                // prefix used by login and registration.
                return (false, errorMessage ?? string.Empty);
            }
        }

        // Success only means the call did not throw; the reset call gives back nothing to check.
        return (true, "success");

        (bool, string) InvokeForgotPassword()
        {
            try
            {
                client.ForgotPassword(mail, mauiTransactionConfiguration.ApplicationEndpointId);
            }
            catch (Exception ex)
            {
                return (false, ex.Message);
            }

            return (true, string.Empty);
        }
    }

    /// <summary>
    /// Wraps the password in the configured pre- and post-salt, hashes the UTF-8 bytes with SHA-256
    /// and returns 64 lowercase hex characters; login and registration must use the same salts for
    /// the server to match.
    /// </summary>
    internal string HashPassword(string password)
    {
        var mauiTransactionConfiguration = ConfigurationProvider.Instance.GetConfiguration<MauiTransactionConfiguration>();
        using var sha256 = SHA256.Create(); // SHA256 na výpočet hash
        var hashedBytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(mauiTransactionConfiguration.PreSalt + password + mauiTransactionConfiguration.PostSalt));
        return string.Concat(hashedBytes.Select(v => v.ToString("x2")));
    }
}
