using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using NATS.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObroDor.Exceptions;
using PrirerenStd.PublisherSubscriber;
using PrirerenStd.PublisherSubscriber.Interfaces;

namespace ObroDor;

/// <summary>
/// NATS client: publishes payloads as JSON and hands received ones to handlers keyed by subject
/// pattern ("*" is one token, ">" the rest). It connects on first use or through Connect; after a
/// loss the library reconnects every DelayBeforeReconnecting and subscribes again. With
/// reconnectOnConnect, Connect does not throw when the server is down: it waits, trying again the
/// same way, until the server answers.
/// </summary>
public class NatsClient(
    NatsScope natsScope,
    string clientId,
    TimeSpan? delayBeforeReconnecting = null,
    bool reconnectOnConnect = false)
    : IPublisherSubscriberClient, IDisposable
{
    private IConnection? _connection;
    private PublisherSubscriberClientState _state;

    /// <summary>
    /// Server subscriptions by subject, with their queue group and callback; the subscription is
    /// null until the client is connected.
    /// </summary>
    private readonly Dictionary<string, (string? Queue, EventHandler<MsgHandlerEventArgs> Callback, IAsyncSubscription? Subscription)>
        _subscriptions = new();

    /// <summary>
    /// Handlers by the regex of their subject pattern: a PayloadHandler&lt;T&gt;, or a
    /// PayloadHandler&lt;TPayload,TFlowMessage&gt; for full message information; handlers added on one
    /// pattern are combined.
    /// </summary>
    protected readonly Dictionary<string, Delegate> _messageReceivedDelegates = new();

    public string ClientId { get; } = clientId;

    public TimeSpan DelayBeforeReconnecting { get; } = delayBeforeReconnecting ?? TimeSpan.FromSeconds(5);

    public bool IsConnected => _connection?.State == ConnState.CONNECTED;

    public bool IsDisposed { get; private set; }

    /// <summary>
    /// The last connection or message error.
    /// </summary>
    public Exception? ExceptionError { get; private set; }

    /// <summary>
    /// Raised for every message received, before its handlers run.
    /// </summary>
    public event Action<NatsMessage>? MessageReceived;

    public event StateChanged? StateChanged;

    /// <summary>
    /// StateChanged fires only when the value actually changes.
    /// </summary>
    public PublisherSubscriberClientState State
    {
        get => _state;
        private set
        {
            if (value == _state) return;
            _state = value;
            StateChanged?.Invoke(this, new StateChangedArgs(value));
        }
    }

    /// <summary>
    /// Does nothing once connected; throws NatsException when the server refuses the client or,
    /// without reconnectOnConnect, cannot be reached. Subscriptions recorded before are opened here.
    /// </summary>
    public void Connect()
    {
        lock (_subscriptions)
        {
            if (_connection != null) return;
            var options = natsScope.Options;
            options.Name = ClientId;
            options.AllowReconnect = true;
            options.MaxReconnect = Options.ReconnectForever;
            options.ReconnectWait = (int)DelayBeforeReconnecting.TotalMilliseconds;
            options.DisconnectedEventHandler = (_, _) => State = PublisherSubscriberClientState.ConnectionLost;
            options.ReconnectedEventHandler = (_, _) => State = PublisherSubscriberClientState.Connected;
            options.AsyncErrorEventHandler = (_, e) => ExceptionError = new NatsException(e.Error);
            options.ClosedEventHandler = (_, e) =>
            {
                if (IsDisposed) return;
                ExceptionError = e.Error ?? e.Conn.LastError ?? ExceptionError;
                State = PublisherSubscriberClientState.InError;
            };
            State = PublisherSubscriberClientState.Connecting;
            try
            {
                _connection = new ConnectionFactory().CreateConnection(options, reconnectOnConnect);
            }
            catch (Exception e)
            {
                ExceptionError = e;
                State = PublisherSubscriberClientState.InError;
                throw new NatsException($"{ClientId}: unable to connect to {options.Url}", e);
            }

            State = IsConnected ? PublisherSubscriberClientState.Connected : PublisherSubscriberClientState.ConnectionLost;
            foreach (var subject in _subscriptions.Keys.ToList())
            {
                OpenSubscription(subject);
            }
        }
    }

    public Task Publish<T>(string topic, T payload) where T : class, new()
    {
        return Publish(topic, JsonConvert.SerializeObject(payload));
    }

    public Task Publish(string topic, string payload)
    {
        return Publish(topic, Encoding.UTF8.GetBytes(payload));
    }

    public Task Publish(string topic, byte[] payload)
    {
        try
        {
            Connect();
            _connection!.Publish(topic, payload);
        }
        catch (Exception e)
        {
            throw new NatsPublishException(topic, e.Message, e);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Sends the payload as JSON to the subject's replier and reads its JSON answer as TOut.
    /// </summary>
    public async Task<TOut> Request<TOut>(string topic, object payload, TimeSpan? timeout = null)
        where TOut : class, new()
    {
        Msg reply;
        try
        {
            Connect();
            reply = await _connection!.RequestAsync(topic, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(payload)),
                (int)(timeout ?? TimeSpan.FromSeconds(5)).TotalMilliseconds);
        }
        catch (Exception e)
        {
            throw new NatsPublishException(topic, e.Message, e);
        }

        return JsonConvert.DeserializeObject<TOut>(Encoding.UTF8.GetString(reply.Data))
               ?? throw new NatsMessageReceivedException(typeof(TOut), "Unable to deserialize reply");
    }

    public Task Subscribe<T>(string topic, PayloadHandler<T>? handler = null) where T : class, new()
    {
        AddHandler(topic, handler);
        SubscribeServer(topic, null, (sender, e) => MessageReceivedHandler(sender, e));
        return Task.CompletedTask;
    }

    /// <summary>
    /// The handler gets the payload and the message: the NatsMessage itself when TFlowMessage is
    /// NatsMessage, else a TFlowMessage filled from its fields by name.
    /// </summary>
    public Task SubscribeWithFullMessageInformation<TPayload, TFlowMessage>(string topic,
        PayloadHandler<TPayload, TFlowMessage>? handler = null)
        where TPayload : class, new()
        where TFlowMessage : class, new()
    {
        AddHandler(topic, handler);
        SubscribeServer(topic, null, (sender, e) => MessageReceivedHandler(sender, e, true));
        return Task.CompletedTask;
    }

    /// <summary>
    /// Removes the handler, or all handlers of the subject when none is given; the server
    /// subscription ends with the last one. An unknown subject is ignored.
    /// </summary>
    public virtual Task Unsubscribe<T>(string topic, PayloadHandler<T>? handler = null) where T : class, new()
    {
        var key = GetRegexFromSubject(topic);
        lock (_messageReceivedDelegates)
        {
            if (_messageReceivedDelegates.TryGetValue(key, out var current))
            {
                if (handler != null && current.GetType() != handler.GetType())
                {
                    throw new NatsUnsubscribeException(topic, typeof(T),
                        $"Unable to unsubscribe, a subscription exists on this subject with a different handler : {current.GetType().Name}");
                }

                var rest = handler == null ? null : Delegate.Remove(current, handler);
                if (rest != null)
                {
                    _messageReceivedDelegates[key] = rest;
                    return Task.CompletedTask;
                }

                _messageReceivedDelegates.Remove(key);
            }
        }

        lock (_subscriptions)
        {
            if (_subscriptions.Remove(topic, out var subscription))
            {
                try
                {
                    subscription.Subscription?.Unsubscribe();
                }
                catch (Exception e)
                {
                    throw new NatsUnsubscribeException(topic, e.Message);
                }
            }
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Keeps one entry per pattern; every handler on a pattern must have the same delegate type.
    /// </summary>
    protected void AddHandler(string topic, Delegate? handler)
    {
        if (handler == null) return;
        var key = GetRegexFromSubject(topic);
        lock (_messageReceivedDelegates)
        {
            if (_messageReceivedDelegates.TryGetValue(key, out var current) && current.GetType() != handler.GetType())
            {
                throw new NatsSubscribeException(topic, handler.GetType().GetGenericArguments()[0],
                    $"A subscription already exists on this subject with a different handler : {current.GetType().Name}");
            }

            // Removing first keeps the same handler from being attached twice.
            _messageReceivedDelegates[key] = Delegate.Combine(Delegate.Remove(current, handler), handler)!;
        }
    }

    /// <summary>
    /// Records one server subscription per subject, in a queue group when one is given, and opens
    /// it, connecting first if needed. Errors of the callback set State to MessageInError.
    /// </summary>
    protected void SubscribeServer(string topic, string? queue, Action<object, MsgHandlerEventArgs> onMessage)
    {
        lock (_subscriptions)
        {
            if (_subscriptions.ContainsKey(topic)) return;
            _subscriptions[topic] = (queue, (sender, e) =>
            {
                try
                {
                    MessageReceived?.Invoke(new NatsMessage(e));
                    onMessage(sender, e);
                }
                catch (Exception exception)
                {
                    ExceptionError = exception is TargetInvocationException { InnerException: { } inner } ? inner : exception;
                    State = PublisherSubscriberClientState.MessageInError;
                }
            }, null);
            if (_connection == null)
            {
                try
                {
                    Connect();
                }
                catch (NatsException e)
                {
                    _subscriptions.Remove(topic);
                    throw new NatsSubscribeException(topic, e.Message);
                }
            }
            else
            {
                OpenSubscription(topic);
            }
        }
    }

    private void OpenSubscription(string topic)
    {
        var (queue, callback, _) = _subscriptions[topic];
        try
        {
            var subscription = queue == null
                ? _connection!.SubscribeAsync(topic, callback)
                : _connection!.SubscribeAsync(topic, queue, callback);
            _subscriptions[topic] = (queue, callback, subscription);
            // The server knows the subscription once Subscribe returns.
            if (IsConnected) _connection!.Flush();
        }
        catch (Exception e)
        {
            _subscriptions.Remove(topic);
            throw new NatsSubscribeException(topic, e.Message);
        }
    }

    /// <summary>
    /// Hands the message to the handlers of the subject its subscription was made on.
    /// </summary>
    protected virtual void MessageReceivedHandler(object sender, MsgHandlerEventArgs e, bool returnFullMessage = false)
    {
        CallMessageReceivedDelegate(GetRegexFromSubject(e.Message.ArrivalSubscription.Subject), new NatsMessage(e),
            returnFullMessage);
    }

    /// <summary>
    /// Reads the JSON payload as the handler's type and invokes it; nothing happens when no handler
    /// is stored under the key. Throws NatsMessageReceivedException for a payload that does not
    /// read, or a handler of the other kind.
    /// </summary>
    protected void CallMessageReceivedDelegate(string key, NatsMessage natsMessage, bool returnFullMessage)
    {
        Delegate? handler;
        lock (_messageReceivedDelegates)
        {
            _messageReceivedDelegates.TryGetValue(key, out handler);
        }

        if (handler == null) return;
        var types = handler.GetType().GetGenericArguments();
        if (types.Length != (returnFullMessage ? 2 : 1))
        {
            throw new NatsMessageReceivedException(types[0], "Error while getting message handler");
        }

        object? payload = null;
        try
        {
            payload = JsonConvert.DeserializeObject(natsMessage.Message, types[0]);
        }
        catch (JsonException)
        {
            // reported below
        }

        if (payload == null)
        {
            throw new NatsMessageReceivedException(types[0], "Unable to deserialize message");
        }

        handler.DynamicInvoke(returnFullMessage
            ? [payload, types[1].IsInstanceOfType(natsMessage) ? natsMessage : JObject.FromObject(natsMessage).ToObject(types[1])]
            : [payload]);
    }

    /// <summary>
    /// Turns a name into one subject token: dots, wildcards and white space become "-".
    /// </summary>
    protected string ToSubjectToken(string name)
    {
        return Regex.Replace(name, @"[.*>\s]", "-");
    }

    /// <summary>
    /// Anchored regex of a subject pattern: "a.*.c" gives ^a\.[^.]+\.c$ and "a.>" gives ^a\..+$,
    /// which matches "a.b.c" but not "a".
    /// </summary>
    internal static string GetRegexFromSubject(string subject)
    {
        return "^" + string.Join(@"\.", subject.Split('.')
            .Select(token => token switch { "*" => "[^.]+", ">" => ".+", _ => Regex.Escape(token) })) + "$";
    }

    public void Dispose()
    {
        IsDisposed = true;
        lock (_subscriptions)
        {
            _connection?.Close();
            _connection?.Dispose();
        }

        State = PublisherSubscriberClientState.Undefined;
    }
}
