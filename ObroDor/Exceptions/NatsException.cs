/*
 * Exception types for NATS messaging errors, all deriving from NatsException. Each builds its
 * message text by putting the topic or the payload type's Name in front of the given message, with
 * a colon and, for topics, a newline between them.
 */
using System;

namespace ObroDor.Exceptions;

public class NatsException(string message, Exception? innerException = null)
    : Exception(message, innerException);

public class NatsMessageReceivedException : NatsException
{
    /// <summary>
    /// Only the short type Name is used, so an Order type with message "bad payload" gives "Order :
    /// bad payload"; this type takes no inner exception.
    /// </summary>
    public NatsMessageReceivedException(Type type, string message)
    : base($"{type.Name} : {message}")
    { }
}

public class NatsPublishException(string topic, string message, Exception? innerException = null)
    : NatsException(topic + ":\n" + message, innerException);

public class NatsSubscribeException : NatsException
{
    public NatsSubscribeException(string topic, Type type, string message)
    : base($"{topic} [{type.Name}]:\n{message}")
    { }

    public NatsSubscribeException(string topic, string message)
    : base($"{topic} :\n{message}")
    { }
}

public class NatsUnsubscribeException : NatsException
{
    public NatsUnsubscribeException(string topic, Type type, string message)
    : base($"{topic} [{type.Name}]:\n{message}")
    { }

    public NatsUnsubscribeException(string topic, string message)
    : base($"{topic} :\n{message}")
    { }
}
