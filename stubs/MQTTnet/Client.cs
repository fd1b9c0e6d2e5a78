// Stands in for the MQTTnet 3 API (client options, handlers and results under MQTTnet.Client.*),
// handing on to the served MQTTnet 5 package, reached through `extern alias Mqtt5`.
extern alias Mqtt5;

using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using MQTTnet.Formatter;
using M5 = Mqtt5::MQTTnet;

namespace MQTTnet.Client.Options
{
    /// <summary>
    /// Collects the connection settings into MQTTnet 5's options builder.
    /// </summary>
    public class MqttClientOptionsBuilder
    {
        internal M5.MqttClientOptionsBuilder Mqtt5Builder { get; } = new();

        public MqttClientOptionsBuilder WithClientId(string value)
        {
            Mqtt5Builder.WithClientId(value);
            return this;
        }

        public MqttClientOptionsBuilder WithProtocolVersion(MqttProtocolVersion value)
        {
            Mqtt5Builder.WithProtocolVersion((M5.Formatter.MqttProtocolVersion)value);
            return this;
        }

        public MqttClientOptionsBuilder WithTcpServer(string server, int? port = null)
        {
            Mqtt5Builder.WithTcpServer(server, port);
            return this;
        }

        /// <summary>
        /// Timeout of each exchange with the broker (connect, acknowledgements).
        /// </summary>
        public MqttClientOptionsBuilder WithCommunicationTimeout(TimeSpan value)
        {
            Mqtt5Builder.WithTimeout(value);
            return this;
        }

        public MqttClientOptionsBuilder WithCleanSession(bool value = true)
        {
            Mqtt5Builder.WithCleanSession(value);
            return this;
        }

        public MqttClientOptionsBuilder WithCredentials(string username, string? password = null)
        {
            Mqtt5Builder.WithCredentials(username, password);
            return this;
        }

        /// <summary>
        /// Certificates are the client certificates offered to the broker. A validation handler,
        /// when set, alone decides whether the broker's certificate is accepted.
        /// </summary>
        public MqttClientOptionsBuilder WithTls(MqttClientOptionsBuilderTlsParameters parameters)
        {
            Mqtt5Builder.WithTlsOptions(tls =>
            {
                tls.UseTls(parameters.UseTls)
                    .WithAllowUntrustedCertificates(parameters.AllowUntrustedCertificates)
                    .WithIgnoreCertificateRevocationErrors(parameters.IgnoreCertificateRevocationErrors);

                if (parameters.Certificates != null)
                {
                    tls.WithClientCertificates(parameters.Certificates
                        .Select(c => c as X509Certificate2 ?? new X509Certificate2(c)));
                }

                var handler = parameters.CertificateValidationHandler;
                if (handler != null)
                {
                    // Only the certificate and the policy errors reach the handler, while MQTTnet
                    // 3's context also carries the chain and the client options.
                    tls.WithCertificateValidationHandler(args => handler(new MqttClientCertificateValidationCallbackContext
                    {
                        Certificate = args.Certificate,
                        SslPolicyErrors = args.SslPolicyErrors
                    }));
                }
            });
            return this;
        }
    }

    public class MqttClientOptionsBuilderTlsParameters
    {
        public bool UseTls { get; set; }
        public IEnumerable<X509Certificate>? Certificates { get; set; }
        public bool AllowUntrustedCertificates { get; set; }
        public bool IgnoreCertificateRevocationErrors { get; set; }
        public Func<MqttClientCertificateValidationCallbackContext, bool>? CertificateValidationHandler { get; set; }
    }

    /// <summary>
    /// What the broker presented during the TLS handshake.
    /// </summary>
    public class MqttClientCertificateValidationCallbackContext
    {
        public X509Certificate? Certificate { get; set; }
        public SslPolicyErrors SslPolicyErrors { get; set; }
    }
}

namespace MQTTnet.Client.Connecting
{
    public class MqttClientConnectedEventArgs : EventArgs
    {
    }

    public interface IMqttClientConnectedHandler
    {
        Task HandleConnectedAsync(MqttClientConnectedEventArgs eventArgs);
    }

    public class MqttClientConnectedHandlerDelegate : IMqttClientConnectedHandler
    {
        private readonly Action<MqttClientConnectedEventArgs> _handler;

        public MqttClientConnectedHandlerDelegate(Action<MqttClientConnectedEventArgs> handler)
        {
            _handler = handler ?? throw new ArgumentNullException(nameof(handler));
        }

        public Task HandleConnectedAsync(MqttClientConnectedEventArgs eventArgs)
        {
            _handler(eventArgs);
            return Task.CompletedTask;
        }
    }
}

namespace MQTTnet.Client.Disconnecting
{
    /// <summary>
    /// The MQTT 5 disconnect reason code, cast from MQTTnet 5's; nothing names a reason.
    /// </summary>
    public enum MqttClientDisconnectReason
    {
    }

    public class MqttClientDisconnectedEventArgs : EventArgs
    {
        public MqttClientDisconnectedEventArgs(MqttClientDisconnectReason reasonCode)
        {
            ReasonCode = reasonCode;
        }

        public MqttClientDisconnectReason ReasonCode { get; }
    }

    public interface IMqttClientDisconnectedHandler
    {
        Task HandleDisconnectedAsync(MqttClientDisconnectedEventArgs eventArgs);
    }

    public class MqttClientDisconnectedHandlerDelegate : IMqttClientDisconnectedHandler
    {
        private readonly Action<MqttClientDisconnectedEventArgs> _handler;

        public MqttClientDisconnectedHandlerDelegate(Action<MqttClientDisconnectedEventArgs> handler)
        {
            _handler = handler ?? throw new ArgumentNullException(nameof(handler));
        }

        public Task HandleDisconnectedAsync(MqttClientDisconnectedEventArgs eventArgs)
        {
            _handler(eventArgs);
            return Task.CompletedTask;
        }
    }
}

namespace MQTTnet.Client.Receiving
{
    public interface IMqttApplicationMessageReceivedHandler
    {
        Task HandleApplicationMessageReceivedAsync(MqttApplicationMessageReceivedEventArgs eventArgs);
    }

    public class MqttApplicationMessageReceivedHandlerDelegate : IMqttApplicationMessageReceivedHandler
    {
        private readonly Action<MqttApplicationMessageReceivedEventArgs> _handler;

        public MqttApplicationMessageReceivedHandlerDelegate(Action<MqttApplicationMessageReceivedEventArgs> handler)
        {
            _handler = handler ?? throw new ArgumentNullException(nameof(handler));
        }

        public Task HandleApplicationMessageReceivedAsync(MqttApplicationMessageReceivedEventArgs eventArgs)
        {
            _handler(eventArgs);
            return Task.CompletedTask;
        }
    }
}

namespace MQTTnet.Client.Publishing
{
    /// <summary>
    /// The managed client only queues a message, so its result is always Success.
    /// </summary>
    public enum MqttClientPublishReasonCode
    {
        /// <summary>
        /// Only Success is declared, whereas MQTTnet 3's enum also names MQTT 5 publish failure
        /// codes such as NotAuthorized and QuotaExceeded.
        /// </summary>
        Success = 0
    }

    public class MqttClientPublishResult
    {
        public MqttClientPublishReasonCode ReasonCode { get; set; } = MqttClientPublishReasonCode.Success;
        public string? ReasonString { get; set; }
    }
}
