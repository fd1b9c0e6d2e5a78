// Stands in for the MQTTnet 3 API (core types under MQTTnet, MQTTnet.Protocol, MQTTnet.Formatter and
// MQTTnet.Exceptions), handing on to the served MQTTnet 5 package, reached through `extern alias Mqtt5`.
extern alias Mqtt5;

using System.Buffers;
using System.Text;
using MQTTnet.Client.Publishing;
using MQTTnet.Client.Receiving;
using MQTTnet.Exceptions;
using MQTTnet.Protocol;
using M5 = Mqtt5::MQTTnet;

namespace MQTTnet
{
    /// <summary>
    /// Creates clients; the managed client comes from the extension in MQTTnet.Extensions.ManagedClient.
    /// </summary>
    public interface IMqttFactory
    {
    }

    /// <summary>
    /// Holds the MQTTnet 5 factory that makes the clients doing the work.
    /// </summary>
    public sealed class MqttFactory : IMqttFactory
    {
        internal M5.MqttClientFactory Factory { get; } = new();
    }

    /// <summary>
    /// One MQTT message as sent or received. The properties are settable so that storages can
    /// serialize queued messages.
    /// </summary>
    public class MqttApplicationMessage
    {
        public string Topic { get; set; }
        public byte[]? Payload { get; set; }
        public MqttQualityOfServiceLevel QualityOfServiceLevel { get; set; }
        public bool Retain { get; set; }
        public string? ResponseTopic { get; set; }

        internal M5.MqttApplicationMessage ToMqtt5()
        {
            return new M5.MqttApplicationMessage
            {
                Topic = Topic,
                Payload = new ReadOnlySequence<byte>(Payload ?? []),
                QualityOfServiceLevel = (M5.Protocol.MqttQualityOfServiceLevel)QualityOfServiceLevel,
                Retain = Retain,
                ResponseTopic = ResponseTopic
            };
        }

        internal static MqttApplicationMessage FromMqtt5(M5.MqttApplicationMessage message)
        {
            return new MqttApplicationMessage
            {
                Topic = message.Topic,
                Payload = message.Payload.ToArray(),
                QualityOfServiceLevel = (MqttQualityOfServiceLevel)message.QualityOfServiceLevel,
                Retain = message.Retain,
                ResponseTopic = message.ResponseTopic
            };
        }
    }

    public class MqttApplicationMessageBuilder
    {
        private string _topic;
        private byte[]? _payload;
        private MqttQualityOfServiceLevel _qualityOfServiceLevel;
        private bool _retain;

        public MqttApplicationMessageBuilder WithTopic(string topic)
        {
            _topic = topic;
            return this;
        }

        public MqttApplicationMessageBuilder WithPayload(byte[]? payload)
        {
            _payload = payload;
            return this;
        }

        /// <summary>
        /// UTF-8 bytes; null or an empty string gives no payload.
        /// </summary>
        public MqttApplicationMessageBuilder WithPayload(string? payload)
        {
            _payload = string.IsNullOrEmpty(payload) ? null : Encoding.UTF8.GetBytes(payload);
            return this;
        }

        public MqttApplicationMessageBuilder WithQualityOfServiceLevel(MqttQualityOfServiceLevel qualityOfServiceLevel)
        {
            _qualityOfServiceLevel = qualityOfServiceLevel;
            return this;
        }

        public MqttApplicationMessageBuilder WithRetainFlag(bool value = true)
        {
            _retain = value;
            return this;
        }

        public MqttApplicationMessage Build()
        {
            if (string.IsNullOrEmpty(_topic))
            {
                throw new MqttProtocolViolationException("The message has no topic.");
            }

            return new MqttApplicationMessage
            {
                Topic = _topic,
                Payload = _payload,
                QualityOfServiceLevel = _qualityOfServiceLevel,
                Retain = _retain
            };
        }
    }

    public static class MqttApplicationMessageExtensions
    {
        /// <summary>
        /// Null for no payload, otherwise the payload read as UTF-8.
        /// </summary>
        public static string? ConvertPayloadToString(this MqttApplicationMessage applicationMessage)
        {
            ArgumentNullException.ThrowIfNull(applicationMessage);
            return applicationMessage.Payload == null ? null : Encoding.UTF8.GetString(applicationMessage.Payload);
        }
    }

    public class MqttApplicationMessageReceivedEventArgs : EventArgs
    {
        public MqttApplicationMessageReceivedEventArgs(string clientId, MqttApplicationMessage applicationMessage)
        {
            ClientId = clientId;
            ApplicationMessage = applicationMessage ?? throw new ArgumentNullException(nameof(applicationMessage));
        }

        /// <summary>
        /// The id of the client that received the message.
        /// </summary>
        public string ClientId { get; }

        public MqttApplicationMessage ApplicationMessage { get; }
    }

    public class MqttTopicFilter
    {
        public string Topic { get; set; }
        public MqttQualityOfServiceLevel QualityOfServiceLevel { get; set; }
    }

    public interface IApplicationMessageReceiver
    {
        IMqttApplicationMessageReceivedHandler ApplicationMessageReceivedHandler { get; set; }
    }

    public interface IApplicationMessagePublisher
    {
        Task<MqttClientPublishResult> PublishAsync(MqttApplicationMessage applicationMessage, CancellationToken cancellationToken);
    }

    public static class ApplicationMessagePublisherExtensions
    {
        public static Task<MqttClientPublishResult> PublishAsync(this IApplicationMessagePublisher publisher,
            MqttApplicationMessage applicationMessage)
        {
            return publisher.PublishAsync(applicationMessage, CancellationToken.None);
        }

        /// <summary>
        /// Publishes the messages one after the other, in order.
        /// </summary>
        public static async Task PublishAsync(this IApplicationMessagePublisher publisher,
            IEnumerable<MqttApplicationMessage> applicationMessages)
        {
            foreach (var applicationMessage in applicationMessages)
            {
                await publisher.PublishAsync(applicationMessage, CancellationToken.None);
            }
        }
    }
}

namespace MQTTnet.Protocol
{
    /// <summary>
    /// Same numbers as the MQTT QoS levels and as MQTTnet 5's enum, so both cast into each other.
    /// </summary>
    public enum MqttQualityOfServiceLevel
    {
        AtMostOnce = 0,
        AtLeastOnce = 1,
        ExactlyOnce = 2
    }
}

namespace MQTTnet.Formatter
{
    /// <summary>
    /// Same numbers as MQTTnet 5's enum (the protocol level byte of CONNECT).
    /// </summary>
    public enum MqttProtocolVersion
    {
        V311 = 4
    }
}

namespace MQTTnet.Exceptions
{
    /// <summary>
    /// A message or topic breaks the MQTT rules; raised before anything is sent.
    /// </summary>
    public class MqttProtocolViolationException : Exception
    {
        public MqttProtocolViolationException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The broker could not be reached or refused the request.
    /// </summary>
    public class MqttCommunicationException : Exception
    {
        public MqttCommunicationException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }
}
