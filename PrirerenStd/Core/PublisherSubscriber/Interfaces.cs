namespace PrirerenStd.PublisherSubscriber.Interfaces
{
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// What a publisher/subscriber client offers whatever its protocol (MQTT, NATS): topics are the
    /// protocol's own, with its wildcards; typed payloads travel as JSON.
    /// </summary>
    public interface IPublisherSubscriberClient
    {
        string ClientId { get; }

        PublisherSubscriberClientState State { get; }

        Task Publish<T>(string topic, T payload) where T : class, new();

        Task Publish(string topic, byte[] payload);

        Task Publish(string topic, string payload);

        Task Subscribe<T>(string topic, PayloadHandler<T>? handler = null) where T : class, new();

        Task SubscribeWithFullMessageInformation<TPayload, TFlowMessage>(string topic,
            PayloadHandler<TPayload, TFlowMessage>? handler = null)
            where TPayload : class, new()
            where TFlowMessage : class, new();

        /// <summary>
        /// Removes one handler, or every handler of the topic when none is given.
        /// </summary>
        Task Unsubscribe<T>(string topic, PayloadHandler<T>? handler = null) where T : class, new();
    }

    /// <summary>
    /// A client reading a persistent stream through consumers: from a date, durably, or with the
    /// full message information; isMessageAck acknowledges each message once handled.
    /// </summary>
    public interface IStreamClient
    {
        Task SubscribeWithPullingPreviousMessage<T>(string streamName, string subject, DateTime lastMessageDateTime,
            PayloadHandler<T> payloadHandler, bool isMessageAck, bool isTestConsumer) where T : class, new();

        Task SubscribeDurably<T>(string streamName, string subject, DateTime lastMessageDateTime,
            PayloadHandler<T> payloadHandler, bool isMessageAck) where T : class, new();

        Task SubscribeDurably<T>(string streamName, string subject, PayloadHandler<T> payloadHandler,
            bool isMessageAck) where T : class, new();

        Task SubscribeWithFullMessageInformation<TPayload, TFlowMessage>(string streamName, string subject,
            string serviceName, DateTime lastMessageDateTime, PayloadHandler<TPayload, TFlowMessage> payloadHandler,
            bool isMessageAck)
            where TPayload : class, new()
            where TFlowMessage : class, new();
    }
}
