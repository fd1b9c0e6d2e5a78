namespace ObroDor.RequestReply;

/// <summary>
/// Base of the request payloads a NatsReplier answers; requests travel as JSON.
/// </summary>
public class BaseRequest
{
}

/// <summary>
/// Answers one request; the answer is sent back to the requester as JSON.
/// </summary>
public delegate TOut ReplyHandler<TIn, TOut>(TIn request) where TIn : BaseRequest;
