using System.Diagnostics;
using System.Net.Sockets;
using System.Text;
using GarteNia;
using MQTTnet.Extensions.ManagedClient;

namespace Examples
{
    /// <summary>
    /// Debian's mosquitto started on loopback on the CI ports: anonymous clients on IstdMqttFactory.CiScope's port, and
    /// on CiAuthScope's port only the users given, written at start to a password file with mosquitto_passwd (the user
    /// name is the client id). Dispose stops it; sessions live as long as the process.
    /// </summary>
    public sealed class Mosquitto : IDisposable
    {
        private readonly Process _process;
        private readonly string _directory;

        private Mosquitto(Process process, string directory)
        {
            this._process = process;
            this._directory = directory;
        }

        public static Mosquitto Start(params (string User, string Password)[] users)
        {
            // Created readable by all: started as root, mosquitto reads its files as the mosquitto user.
            string directory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "mosquitto-" + Guid.NewGuid().ToString("N"))).FullName;
            string passwords = Path.Combine(directory, "passwd");
            File.WriteAllText(passwords, string.Empty);
            foreach (var (user, password) in users)
            {
                using var passwd = Process.Start("mosquitto_passwd", new[] { "-b", passwords, user, password })!;
                passwd.WaitForExit();
                if (passwd.ExitCode != 0)
                    throw new InvalidOperationException($"mosquitto_passwd failed for {user}");
            }

            MqttScope anonymous = IstdMqttFactory.Instance.CiScope, authenticated = IstdMqttFactory.Instance.CiAuthScope;
            string config = Path.Combine(directory, "mosquitto.conf");
            File.WriteAllLines(config, new[]
            {
                "per_listener_settings true", "persistence false",
                $"listener {anonymous.Port} {anonymous.ServerUrl}", "allow_anonymous true",
                $"listener {authenticated.Port} {authenticated.ServerUrl}", "allow_anonymous false", "password_file " + passwords,
            });

            var log = new StringBuilder();
            var process = new Process { StartInfo = new ProcessStartInfo("mosquitto", new[] { "-c", config }) { RedirectStandardError = true } };
            process.ErrorDataReceived += (_, e) => { lock (log) log.AppendLine(e.Data); };
            process.Start();
            process.BeginErrorReadLine();
            var broker = new Mosquitto(process, directory);
            var timeout = Stopwatch.StartNew();
            while (!Accepts(anonymous) || !Accepts(authenticated))
            {
                if (process.HasExited || timeout.Elapsed > TimeSpan.FromSeconds(10))
                {
                    broker.Dispose();
                    lock (log) throw new InvalidOperationException("mosquitto did not start: " + log);
                }

                Thread.Sleep(50);
            }

            return broker;
        }

        private static bool Accepts(MqttScope scope)
        {
            try
            {
                using var client = new TcpClient(scope.ServerUrl, scope.Port);
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            if (!this._process.HasExited)
                this._process.Kill();
            this._process.WaitForExit();
            this._process.Dispose();
            Directory.Delete(this._directory, true);
        }
    }

    /// <summary>
    /// A store of a client's pending messages kept in memory, whose availability is switched by hand, as a database or
    /// a disk going away would switch it.
    /// </summary>
    public class MemoryMqttStorage : IMqttClientStorage
    {
        private bool _isAvailable = true;

        public event AvailableChanged? AvailableChanged;

        public string ClientId { get; set; } = string.Empty;

        public List<ManagedMqttApplicationMessage> Saved { get; private set; } = new();

        public bool IsAvailable
        {
            get => this._isAvailable;
            set
            {
                if (this._isAvailable == value)
                    return;
                this._isAvailable = value;
                this.AvailableChanged?.Invoke(this, new AvailableChangedArgs(value));
            }
        }

        public Task SaveQueuedMessagesAsync(IList<ManagedMqttApplicationMessage> messages)
        {
            this.Saved = messages.ToList();
            return Task.CompletedTask;
        }

        public Task<IList<ManagedMqttApplicationMessage>> LoadQueuedMessagesAsync()
        {
            return Task.FromResult<IList<ManagedMqttApplicationMessage>>(this.Saved.ToList());
        }
    }
}
