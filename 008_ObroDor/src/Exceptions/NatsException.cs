namespace ObroDor.Exceptions;

/// <summary>
/// General library error, optionally wrapping the underlying cause.
/// </summary>
public class NatsException(string message, Exception? innerException = null)
    : Exception(message, innerException);
