// Stand-in of the application sign-in service (see SignInStandIn.cs): the command line that starts it on
// 127.0.0.1 and runs until stopped (Ctrl+C or SIGTERM).
// Usage: SignInApi [port] [endpointId=applicationUrl ...]; the public transaction key comes from
// PRIREREN_PUBLIC_TRANSACTION_KEY, the salt secret from PRIREREN_SALT_SECRET and the pairing access token from
// PRIREREN_PAIRING_ACCESS_TOKEN.
using PrirerenStd.Configuration;
using PrirerenStd.Security.Transaction.Configuration;
using SignInApi;

ConfigurationProvider.Instance.GetConfiguration<TransactionConfiguration>().PublicTransactionKey =
    Environment.GetEnvironmentVariable("PRIREREN_PUBLIC_TRANSACTION_KEY") ?? throw new InvalidOperationException("Set PRIREREN_PUBLIC_TRANSACTION_KEY");
int port = args.Length > 0 && int.TryParse(args[0], out int p) ? p : 5080;
var endpoints = args.Where(a => a.Contains('=')).Select(a => a.Split('=', 2)).ToDictionary(a => a[0], a => a[1]);
using var service = SignInStandIn.Start(port, endpoints);
service.PairingAccessToken = Environment.GetEnvironmentVariable("PRIREREN_PAIRING_ACCESS_TOKEN");
Console.WriteLine($"Sign-in service stand-in listening on {service.Url}, endpoints: {string.Join(", ", endpoints.Keys)}");

var stopped = new ManualResetEventSlim();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stopped.Set(); };
AppDomain.CurrentDomain.ProcessExit += (_, _) => stopped.Set();
stopped.Wait();
