// Stand-in of the application sign-in service that QuataTec's remote clients call; the service is not in the
// repository. It answers Irc/Terminal/RegisterTerminal, Irc/Application/Login, Irc/Application/Register and
// Irc/Application/ForgotPassword over HTTP on 127.0.0.1, and beside them the pairing service's Irc/Pairing/SetLastBlePairing
// (the gateways a phone paired over Bluetooth): it decodes each signed transaction with ObroTor's
// TransactionSecurityProvider, keeps terminals, users and pairings in memory, keeps only the password hashes hashed again with
// ObroTor's AuthSecurityProvider, and signs the users in with ObroTor's web tokens. Answers use the SyleTra forms.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using ObroTor.Security;
using ObroTor.Transaction;
using PrirerenStd.Provisioning.Models;
using PrirerenStd.Security;
using PrirerenStd.Security.Transaction.Interfaces;
using PrirerenStd.Security.Transaction.Model;
using PrirerenStd.Service.Applications;
using PrirerenStd.Service.Rbac.Enums;
using PrirerenStd.Service.Rbac.Interfaces;
using QuataTec;
using SyleTra.Controller.ApplicationForm;
using SyleTra.Controller.TerminalForm;
using RegisterResult = SyleTra.Controller.ApplicationForm.RegisterResult;
using TerminalRegisterResult = SyleTra.Controller.TerminalForm.RegisterResult;

namespace SignInApi;

/// <summary>
/// The sign-in service on 127.0.0.1: start it with the application endpoints it serves, point the app's
/// ApplicationAuthenticationUrl at <see cref="Url"/>, and dispose it when done. The public transaction key is the
/// one of the process's TransactionConfiguration; the salts come from PRIREREN_SALT_SECRET.
/// </summary>
public sealed class SignInStandIn : ITerminalSecurityProvider, IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly TransactionSecurityProvider _transactions = new();
    private readonly AuthSecurityProvider _passwords = new();
    private readonly AuthTokenSecurityProvider _tokens = new();
    private readonly Dictionary<string, ApplicationEndpoint> _endpoints;
    private readonly ConcurrentDictionary<string, RegisteredTerminal> _terminals = new();
    private readonly ConcurrentDictionary<string, User> _users = new();

    private SignInStandIn(IDictionary<string, string> endpointUrls)
    {
        _endpoints = endpointUrls.ToDictionary(e => e.Key, e => new ApplicationEndpoint(e.Key, e.Key, string.Empty, string.Empty, e.Value, new Application(e.Key, e.Key, AccessMode.User)));

        // The provider looks the terminal provider up in the process-wide factory once, on its first terminal
        // transaction. An app in the same process registers its own there (its current terminal), so this
        // provider is made to look up the terminals of this service, and the factory is given back as it was.
        var previous = SecurityProviderFactory.Instance.GetProvider<ITerminalSecurityProvider>();
        SecurityProviderFactory.Instance.AddProvider<ITerminalSecurityProvider>(this);
        _transactions.DecodeTerminalTransaction(new TerminalSignedTransaction { TerminalId = "-" });
        SecurityProviderFactory.Instance.AddProvider(previous);
    }

    public int Port { get; private set; }

    public string Url => $"http://127.0.0.1:{Port}";

    /// <summary>
    /// The mails a reset-password mail was sent to, in order.
    /// </summary>
    public ConcurrentQueue<string> ResetMailsSent { get; } = new();

    /// <summary>
    /// The pairing access token the pairing route takes; none: every pairing is refused.
    /// </summary>
    public string? PairingAccessToken { get; set; }

    /// <summary>
    /// The last Bluetooth pairing reported of each gateway, by serial number.
    /// </summary>
    public ConcurrentDictionary<string, LastBlePairing> LastBlePairings { get; } = new();

    /// <summary>
    /// Starts listening on 127.0.0.1; port 0 picks a free port.
    /// </summary>
    /// <param name="endpointUrls">The application endpoints served: endpoint id to the application's URL.</param>
    public static SignInStandIn Start(int port, IDictionary<string, string> endpointUrls)
    {
        var service = new SignInStandIn(endpointUrls);
        if (port == 0)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }

        service.Port = port;
        service._listener.Prefixes.Add(service.Url + "/");
        service._listener.Start();
        _ = service.AcceptLoop();
        return service;
    }

    /// <summary>
    /// A registered terminal, as the transactions find it.
    /// </summary>
    public ITerminal? GetTerminal(string terminalId)
    {
        return _terminals.GetValueOrDefault(terminalId);
    }

    public void Dispose() => _listener.Close();

    private async Task AcceptLoop()
    {
        while (true)
        {
            HttpListenerContext context;
            try
            {
                context = await _listener.GetContextAsync();
            }
            catch (Exception)
            {
                return; // stopped
            }

            _ = Task.Run(() => Serve(context));
        }
    }

    private void Serve(HttpListenerContext context)
    {
        string route = context.Request.Url!.AbsolutePath.Trim('/');
        int status = 200;
        string answer;
        try
        {
            string body = new StreamReader(context.Request.InputStream).ReadToEnd();
            answer = JsonConvert.SerializeObject(Handle(route, body));
        }
        catch (Exception e)
        {
            status = e switch { KeyNotFoundException => 404, UnauthorizedAccessException => 401, JsonException => 400, _ => 500 };
            answer = e.Message;
        }

        Console.WriteLine($"{context.Request.HttpMethod} {route} -> {status}");
        byte[] bytes = Encoding.UTF8.GetBytes(answer);
        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json";
        context.Response.OutputStream.Write(bytes);
        context.Response.Close();
    }

    private object? Handle(string route, string body)
    {
        return route switch
        {
            "Irc/Terminal/RegisterTerminal" => RegisterTerminal(Public<TerminalRegisterTerminalArgs>(body).Terminal),
            "Irc/Application/Login" => Terminal<ApplicationLoginArgs>(body, (a, tid) => Login(a.Args, tid)),
            "Irc/Application/Register" => Terminal<ApplicationRegisterArgs>(body, (a, tid) => Register(a.Args, tid)),
            "Irc/Application/ForgotPassword" => Terminal<ApplicationForgotPasswordArgs>(body, (a, _) => ForgotPassword(a)),
            "Irc/Pairing/SetLastBlePairing" => SetLastBlePairing(Public<LastBlePairing>(body)),
            _ => throw new KeyNotFoundException($"No route {route}"),
        };
    }

    private T Public<T>(string body)
    {
        var (args, status) = _transactions.DecodePublicTransaction<T>(JsonConvert.DeserializeObject<PublicSignedTransaction>(body)!);
        return status == TransactionStatus.TransactionSuccess ? args : throw new UnauthorizedAccessException(status.ToString());
    }

    private object? Terminal<T>(string body, Func<T, string, object?> handle)
    {
        var transaction = JsonConvert.DeserializeObject<TerminalSignedTransaction>(body)!;
        var (args, status) = _transactions.DecodeTerminalTransaction<T>(transaction);
        return status == TransactionStatus.TransactionSuccess ? handle(args, transaction.TerminalId) : throw new UnauthorizedAccessException(status.ToString());
    }

    private TerminalRegisterResult RegisterTerminal(PrirerenStdDatabase.Service.Applications.Models.Terminal terminal)
    {
        if (string.IsNullOrWhiteSpace(terminal?.TerminalPrint))
        {
            return new TerminalRegisterResult { State = TerminalRegisterResultState.Unknown };
        }

        // A device registering again (same print) keeps its terminal id and gets a new key.
        string id = _terminals.Values.FirstOrDefault(t => t.Terminal.TerminalPrint == terminal.TerminalPrint)?.Id ?? Guid.NewGuid().ToString("N");
        var registered = new RegisteredTerminal(id, Convert.ToHexString(RandomNumberGenerator.GetBytes(32)), terminal);
        _terminals[registered.Id] = registered;
        return new TerminalRegisterResult { State = TerminalRegisterResultState.Success, TerminalId = registered.Id, TerminalTransactionKey = registered.TerminalTransactionKey };
    }

    private LoginResult Login(LoginArgs args, string terminalId)
    {
        if (args.TerminalId != terminalId
            || !_endpoints.TryGetValue(args.ApplicationEndpointId ?? string.Empty, out var endpoint)
            || !_users.TryGetValue(UserKey(args.ApplicationEndpointId!, args.Email), out var user)
            || !CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(user.PasswordHash), Encoding.UTF8.GetBytes(_passwords.HashPassword(args.PasswordHash ?? string.Empty))))
        {
            return new LoginResult { State = AuthenticationResult.BadCredentials };
        }

        return new LoginResult { State = AuthenticationResult.Success, Token = _tokens.GenerateEncodedWebToken(user, endpoint, terminalId), Url = endpoint.Url };
    }

    private RegisterResult Register(RegisterArgs args, string terminalId)
    {
        if (args.TerminalId != terminalId || !_endpoints.TryGetValue(args.ApplicationEndpointId ?? string.Empty, out var endpoint))
        {
            return new RegisterResult { State = RegisterResultState.RestrictedAccess };
        }

        var user = new User(Guid.NewGuid().ToString("N"), _passwords.HashPassword(args.PasswordHash ?? string.Empty));
        if (!_users.TryAdd(UserKey(endpoint.Id, args.Email), user))
        {
            return new RegisterResult { State = RegisterResultState.EmailAlreadyExist };
        }

        return new RegisterResult { State = RegisterResultState.Success, Token = _tokens.GenerateEncodedWebToken(user, endpoint, terminalId), Url = endpoint.Url };
    }

    private object? ForgotPassword(ApplicationForgotPasswordArgs args)
    {
        // Answered the same whether the mail is known or not; only a known user is sent the mail.
        if (_users.ContainsKey(UserKey(args.ApplicationEndpointId ?? string.Empty, args.UserEmail)))
        {
            ResetMailsSent.Enqueue(args.UserEmail.Trim().ToLowerInvariant());
            Console.WriteLine($"Reset password mail sent to {args.UserEmail}");
        }

        return null;
    }

    private object? SetLastBlePairing(LastBlePairing pairing)
    {
        if (PairingAccessToken == null || pairing.Token != PairingAccessToken || string.IsNullOrEmpty(pairing.GatewaySerialNumber))
        {
            throw new UnauthorizedAccessException("Pairing refused");
        }

        LastBlePairings[pairing.GatewaySerialNumber] = pairing;
        Console.WriteLine($"Gateway {pairing.GatewaySerialNumber} paired: internet {pairing.Status}, Wi-Fi {pairing.Rssi} dBm");
        return null;
    }

    private static string UserKey(string endpointId, string? mail) => endpointId + "|" + mail?.Trim().ToLowerInvariant();

    private sealed record RegisteredTerminal(string Id, string TerminalTransactionKey, PrirerenStdDatabase.Service.Applications.Models.Terminal Terminal) : ITerminal
    {
        public TerminalState State => TerminalState.Enabled;
    }

    private sealed record User(string Id, string PasswordHash) : IRbacUser;
}
