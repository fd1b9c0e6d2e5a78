using System;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ObroDor.Exceptions;
using PrirerenStd.PublisherSubscriber;

namespace ObroDor.RequestReply;

/// <summary>
/// A member of a queue group: of all clients subscribed on a subject with the same group name,
/// the server hands each message or request to one only.
/// </summary>
public class NatsReplier(NatsScope natsScope, string clientId, string groupName, TimeSpan delayBeforeReconnecting)
    : NatsClient(natsScope, clientId, delayBeforeReconnecting, true)
{
    public string GroupName { get; } = groupName;

    /// <summary>
    /// Waits until the server answers, trying again every DelayBeforeReconnecting; returns false
    /// instead of throwing when the server refuses the client.
    /// </summary>
    public bool TryConnect()
    {
        try
        {
            Connect();
        }
        catch (NatsException)
        {
            // ExceptionError and State tell why.
        }

        return IsConnected;
    }

    /// <summary>
    /// Answers the requests sent to the topic, read from JSON as TIn, with the handler's TOut in
    /// JSON. A request that does not read, or a handler that throws, gets no answer and sets State
    /// to MessageInError.
    /// </summary>
    public void StartReplying<TIn, TOut>(string topic, ReplyHandler<TIn, TOut> replyHandler) where TIn : BaseRequest
    {
        SubscribeServer(topic, GroupName, (_, e) =>
        {
            var request = JsonConvert.DeserializeObject<TIn>(Encoding.UTF8.GetString(e.Message.Data))
                          ?? throw new NatsMessageReceivedException(typeof(TIn), "Unable to deserialize request");
            e.Message.Respond(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(replyHandler(request))));
        });
    }

    public Task SubscribeQueueGroup<T>(string group, string topic, PayloadHandler<T>? handler) where T : class, new()
    {
        AddHandler(topic, handler);
        SubscribeServer(topic, group, (sender, e) => MessageReceivedHandler(sender, e));
        return Task.CompletedTask;
    }
}
