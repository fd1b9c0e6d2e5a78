using NATS.Client;
using ObroDor.Models;

namespace ObroDor;

/// <summary>
/// A NATS server endpoint, with the user credentials to give it when it runs in operator (JWT) mode.
/// </summary>
public class NatsScope
{
    public string ServerUrl { get; set; } = "127.0.0.1";

    public int Port { get; set; } = 4222;

    /// <summary>
    /// When set, the client sends the JWT and signs the server's nonce with the user seed.
    /// </summary>
    public NatsCredentials? Credentials { get; set; }

    /// <summary>
    /// New library options on every read, pointing at nats://ServerUrl:Port.
    /// </summary>
    public Options Options
    {
        get
        {
            var options = ConnectionFactory.GetDefaultOptions();
            options.Url = $"nats://{ServerUrl}:{Port}";
            // The library's default handlers write each event to the console.
            options.DisconnectedEventHandler = options.ClosedEventHandler = (_, _) => { };
            options.AsyncErrorEventHandler = (_, _) => { };
            if (Credentials is { } credentials)
            {
                options.SetUserCredentialHandlers((_, e) => e.JWT = credentials.Base64Jwt, (_, e) =>
                {
                    using var userKeyPair = Nkeys.FromSeed(credentials.Nkey);
                    e.SignedNonce = userKeyPair.Sign(e.ServerNonce);
                });
            }

            return options;
        }
    }
}
