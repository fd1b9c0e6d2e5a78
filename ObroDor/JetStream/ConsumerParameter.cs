using System;

namespace ObroDor.JetStream;

/// <summary>
/// How a consumer acknowledges messages: not at all, or each one explicitly.
/// </summary>
public enum ConsumerAckPolicy
{
    None,

    Explicit,
}

/// <summary>
/// A push consumer to create on a stream: it sends the stream's messages on FilterSubject to
/// DeliverSubject, from the start time when one is given, else from the first message. Name makes
/// it durable.
/// </summary>
public class ConsumerParameter
{
    public ConsumerParameter()
    {
    }

    public ConsumerParameter(DateTime lastMessageDateTime)
    {
        StartTime = lastMessageDateTime;
    }

    public DateTime? StartTime { get; }

    public string? Name { get; set; }

    public string StreamName { get; set; } = "";

    public string DeliverSubject { get; set; } = "";

    public string FilterSubject { get; set; } = "";

    public ConsumerAckPolicy ConsumerAckPolicy { get; set; }
}
