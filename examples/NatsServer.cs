/*
 * Runs nats-server as a child process on loopback, from a temporary directory that holds a copy of
 * one configuration file taken from the nats folder beside this source. The constructor refuses a
 * port that already answers, copies the configuration, and for jwt.conf also writes
 * jwt-accounts.conf with a newly signed operator and account before launching. It then polls the
 * port until the server takes TCP connections, giving up when the process exits or about ten
 * seconds pass. Dispose stops the process and removes the directory, and is also the cleanup path
 * of a failed start.
 */
using System.Diagnostics;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using Microsoft.IdentityModel.Tokens;
using NATS.Client;
using Newtonsoft.Json.Linq;
using ObroDor;
using ObroDor.Models;

namespace Examples
{
    /// <summary>
    /// A nats-server (Debian package nats-server) run on loopback with one of the configurations of
    /// the nats folder beside this file, from a copy in a temporary directory; Dispose stops it.
    /// For jwt.conf an operator and an account are made for the run: Account holds the account's
    /// keys, which are never stored.
    /// </summary>
    public sealed class NatsServer : IDisposable
    {
        private readonly Process _process;
        /// <summary>
        /// Created when the object is built, before the constructor body runs, so every exit from
        /// the constructor, the early port check included, has to delete it.
        /// </summary>
        private readonly DirectoryInfo _directory = Directory.CreateTempSubdirectory("obrodor-nats-");
        private readonly StringBuilder _log = new();

        /// <summary>
        /// Set only when the configuration is jwt.conf; null otherwise.
        /// </summary>
        public NatsAccount? Account { get; }

        public NatsServer(string configuration, NatsScope scope)
        {
            // Checked before anything starts: a server already listening would pass the readiness
            // poll below even if this one failed.
            if (Accepts(scope.Port))
            {
                _directory.Delete();
                throw new InvalidOperationException($"Port {scope.Port} is already taken, by a server this run did not start");
            }

            // CallerFilePath supplies the compile-time path of this source file, so the nats
            // folder is looked up next to the source, not next to the built binary.
            var folder = Path.Combine(Path.GetDirectoryName(SourcePath())!, "nats");
            File.Copy(Path.Combine(folder, configuration), Path.Combine(_directory.FullName, configuration));
            if (configuration == "jwt.conf")
            {
                Account = WriteOperatorAndAccount(Path.Combine(_directory.FullName, "jwt-accounts.conf"));
            }

            // Only the file name is passed; the working directory set below makes it resolve to
            // the copy in the temporary directory.
            var start = new ProcessStartInfo("nats-server", $"-c {configuration}")
            {
                WorkingDirectory = _directory.FullName,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
            };
            _process = Process.Start(start)!;
            _process.ErrorDataReceived += (_, e) => { lock (_log) _log.AppendLine(e.Data); };
            _process.BeginErrorReadLine();
            // Standard output is read and dropped so the child does not block on a full pipe; only
            // stderr goes into the log.
            _process.BeginOutputReadLine();
            // waited counts the 100 ms sleeps, so the limit is about ten seconds plus the time
            // spent in the connection attempts.
            for (var waited = 0; !Accepts(scope.Port); waited += 100)
            {
                if (_process.HasExited || waited > 10000)
                {
                    Dispose();
                    throw new InvalidOperationException($"nats-server -c {configuration} did not start:\n{_log}");
                }

                Thread.Sleep(100);
            }
        }

        private static string SourcePath([CallerFilePath] string path = "") => path;

        private static bool Accepts(int port)
        {
            try
            {
                using var client = new TcpClient("127.0.0.1", port);
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>
        /// Trusts a new operator key and preloads one new account signed by it, with no limits.
        /// </summary>
        private static NatsAccount WriteOperatorAndAccount(string path)
        {
            // The operator key exists only inside this method: its public key is written as
            // trusted and it signs the account JWT, then it is disposed.
            using var operatorKeys = Nkeys.FromSeed(Nkeys.CreateOperatorSeed());
            var accountSeed = Nkeys.CreateAccountSeed();
            var account = new NatsAccount { AccountPublicKey = Nkeys.PublicKeyFromSeed(accountSeed), AccountSigningKey = accountSeed };
            var claims = new JObject
            {
                ["jti"] = Guid.NewGuid().ToString("N"),
                ["iat"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                ["iss"] = operatorKeys.EncodedPublicKey,
                ["name"] = "ObroDorTests",
                ["sub"] = account.AccountPublicKey,
                ["nats"] = JObject.Parse("{limits:{subs:-1,data:-1,payload:-1,imports:-1,exports:-1,wildcards:true,conn:-1,leaf:-1},type:'account',version:2}"),
            };
            // Compact JWT: base64url header, base64url compact JSON claims, then a base64url
            // ed25519 signature by the operator over the ASCII bytes of the first two parts joined
            // by a dot.
            var unsigned = Base64UrlEncoder.Encode("{\"typ\":\"JWT\",\"alg\":\"ed25519-nkey\"}") + "." +
                           Base64UrlEncoder.Encode(claims.ToString(Newtonsoft.Json.Formatting.None));
            var jwt = unsigned + "." + Base64UrlEncoder.Encode(operatorKeys.Sign(Encoding.ASCII.GetBytes(unsigned)));
            // The MEMORY resolver serves the preloaded account JWT, keyed by the account public
            // key.
            File.WriteAllText(path, $"trusted: [\"{operatorKeys.EncodedPublicKey}\"]\nresolver: MEMORY\n" +
                                    $"resolver_preload: {{\n  {account.AccountPublicKey}: \"{jwt}\"\n}}\n");
            return account;
        }

        public void Dispose()
        {
            // Kill and wait only for a live process; after a failed start it may already have
            // exited.
            if (!_process.HasExited)
            {
                _process.Kill();
                _process.WaitForExit();
            }

            _process.Dispose();
            // Recursive, so the copied configuration and any generated account file go with it.
            _directory.Delete(true);
        }
    }
}
