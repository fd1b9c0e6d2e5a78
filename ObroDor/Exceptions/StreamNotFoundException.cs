/*
 * Marks a stream that cannot be found; may wrap an inner exception.
 */
namespace ObroDor.Exceptions;

public class StreamNotFoundException(string message, Exception? innerException = null)
    : Exception(message, innerException);
