namespace PrirerenStd.PublisherSubscriber
{
    /// <summary>
    /// Connection state of a publisher/subscriber client, whatever its protocol.
    /// </summary>
    public enum PublisherSubscriberClientState
    {
        Undefined,

        Connecting,

        Connected,

        ConnectionLost,

        MessageInError,

        InError,
    }

    /// <summary>
    /// Receives the payload of a message, deserialized to T.
    /// </summary>
    public delegate void PayloadHandler<T>(T payload);

    /// <summary>
    /// Receives the payload of a message and the message itself with its transport information.
    /// </summary>
    public delegate void PayloadHandler<TPayload, TFlowMessage>(TPayload payload, TFlowMessage flowMessage);
}
