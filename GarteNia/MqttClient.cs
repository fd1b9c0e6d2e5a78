/*
 * Wraps an MQTTnet managed client so callers can publish JSON-serialized or raw payloads and
 * subscribe typed handlers to topic filters, while tracking connection health. Incoming messages
 * first raise a global event. They are then matched against anchored regexes built from the
 * subscribed filters, turned into the handler's payload type by reflection, and passed to the
 * stored PayloadHandler delegates. Managed-client callbacks and the optional storage's
 * ChangedState event drive State, Error and ExceptionError through SetOkState, SetError and
 * EvaluateStorage, and CheckLiveness reads that state. Subscriptions live in two shared
 * collections: the handler dictionary keyed by regex, and the list of subscribed topics read by
 * the receive path and UnsubscribeAll. Publishing methods start the client on demand, so Connect
 * need not be called first.
 */
using System.Text.RegularExpressions;
using PrirerenStd.PublisherSubscriber;
using PrirerenStd.PublisherSubscriber.Interfaces;
using PrirerenStd.Serialization.Json;
using PrirerenStd.SystemExt;
using PrirerenStd.Models;
using System.Threading.Tasks;
using GarteNia.Enums;
using GarteNia.Exceptions;
using GarteNia.Model;
using MQTTnet;
using MQTTnet.Client;
using MQTTnet.Client.Connecting;
using MQTTnet.Client.Options;
using MQTTnet.Client.Receiving;
using MQTTnet.Exceptions;
using MQTTnet.Extensions.ManagedClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using PrirerenStdDatabase.Liveness;
using PrirerenStdDatabase.Models;
using MQTTnet.Client.Disconnecting;
using MQTTnet.Client.Publishing;
using MQTTnet.Formatter;
using MQTTnet.Protocol;
using System.Collections.Concurrent;

namespace GarteNia;

public class MqttClient : ILivenessCheckable, IPublisherSubscriberClient, IDisposable
{
    /// <summary>
    /// Shared by every instance. Connect uses it as the communication timeout, and the batch
    /// Publish uses it as the longest wait for the queue to drain, so changing it affects all
    /// clients at once.
    /// </summary>
    public static TimeSpan TimeOutSpan = TimeSpan.FromSeconds(5);
    
    /// <summary>
    /// The managed client owns reconnection and the outgoing queue. IsStarted means StartAsync ran,
    /// while IsConnected means a broker session is currently up, and the two can differ.
    /// </summary>
    private readonly IManagedMqttClient _client;
    private readonly MqttScope _scope;
    /// <summary>
    /// The same object is handed to the managed client as its queue storage in Connect. Its State
    /// decides between ConnectionLost and an error in EvaluateStorage.
    /// </summary>
    private MqttClientStorage _storage;

    /// <summary>
    /// Raised for every incoming message before any typed handler runs, whatever its retain flag.
    /// </summary>
    public event Action<MqttMessage> MessageReceived;
    /// <summary>
    /// Raised only when no typed handler was invoked for the message.
    /// </summary>
    public event Action<MqttMessage> MessageReceivedNotHandled;

    public bool IsStarted => _client.IsStarted;
    
    /// <summary>
    /// The setter moves the ChangedState subscription from the old storage to the new one, so only
    /// the current storage can trigger EvaluateStorage. Setting null, as Dispose does, only unhooks
    /// it.
    /// </summary>
    public MqttClientStorage Storage
    {
        get => _storage;
        set
        {
            if (_storage != null)
            {
                _storage.ChangedState -= StorageOnChangedState;
            }

            _storage = value;

            if (_storage != null)
            {
                _storage.ChangedState += StorageOnChangedState;
            }
        }
    }

    /// <summary>
    /// Any storage state change re-evaluates health, but EvaluateStorage does nothing while
    /// connected.
    /// </summary>
    private void StorageOnChangedState(object sender, MqttClientChangedStateArgs args)
    {
        EvaluateStorage();
    }

    public bool IsDisposed { get; private set; }

    private PublisherSubscriberClientState _state;

    /// <summary>
    /// StateChanged fires only on a real change. A second SetError with a different error type
    /// while already InError updates Error silently.
    /// </summary>
    public PublisherSubscriberClientState State
    {
        get => _state;
        private set
        {
            if (value == _state)
            {
                return;
            }

            _state = value;
            StateChanged?.Invoke(this, new StateChangedArgs(value));
        }
    }

    public MqttClientErrorType Error { get; private set; }
    public Exception ExceptionError { get; private set; }
    public string ClientId { get; }
    /// <summary>
    /// Written by the disconnected callback from the reason code the managed client reports.
    /// </summary>
    public MqttClientDisconnectReason DisconnectReason { get; set; }
    public event StateChanged StateChanged;

    /// <summary>
    /// Maps to the MQTT clean-session flag in Connect and can be overridden by Connect's argument.
    /// </summary>
    public bool NonPersistentSession { get; private set; }
    
    private readonly MqttCredentials _credentials;

    /// <summary>
    /// Key is the anchored regex from GetRegexFromTopic. Value holds the payload type, the
    /// PayloadHandler delegate stored as object, and the plain topic without any $share prefix. One
    /// entry per key means one payload type per topic filter.
    /// </summary>
    private readonly Dictionary<string, (Type, object, string)> _messageReceivedDelegates =
        new Dictionary<string, (Type, object, string)>();

    // group, topic, retain
    private readonly List<(string, string, bool)> _subscribedTopics = new List<(string, string, bool)>();

    /// <summary>
    /// No credentials are kept, so Connect sends none. Storage goes through the property so its
    /// event is hooked, and InitHandlers must run after _client exists.
    /// </summary>
    public MqttClient(MqttScope scope, string id, MqttClientStorage storage = null, bool cleanSession = false)
    {
        ClientId = id;
        _scope = scope;
        NonPersistentSession = cleanSession;
        _client = new MqttFactory().CreateManagedMqttClient();
        Storage = storage;
        
        InitHandlers();
    }
    
    /// <summary>
    /// Uses the supplied managed client with a fixed scope, clean session and no storage. Every
    /// disconnection or failed connection therefore ends in InError with NoStorage.
    /// </summary>
    internal MqttClient(IManagedMqttClient managedClient)
    {
        _client = managedClient;
        ClientId = "mock";
        _scope = new MqttScope
        {
            ConnectionType = ConnectionType.Tcp,
            Port = 1000,
            ServerUrl = "127.0.0.1",
        };
        NonPersistentSession = true;
        
        InitHandlers();
    }

    /// <summary>
    /// credentials.Client serves both as the client id and as the user name sent in Connect.
    /// </summary>
    public MqttClient(MqttScope scope, MqttCredentials credentials, bool cleanSession = false, MqttClientStorage storage = null)
    {
        ClientId = credentials.Client;
        _credentials = credentials;
        _scope = scope;
        NonPersistentSession = cleanSession;
        _client = new MqttFactory().CreateManagedMqttClient();
        Storage = storage;

        InitHandlers();
    }

    private void InitHandlers()
    {
        // Every received message enters the dispatch path through this delegate.
        _client.ApplicationMessageReceivedHandler =
            new MqttApplicationMessageReceivedHandlerDelegate(MessageReceivedHandlerInternal);
        
        _client.SynchronizingSubscriptionsFailedHandler =
            new SynchronizingSubscriptionsFailedHandlerDelegate(args =>
            {
                SetError(MqttClientErrorType.SubscriptionFailed, args.Exception);
            });
        // Connected is set only here, when the broker session is up, not when Connect returns.
        _client.ConnectedHandler = new MqttClientConnectedHandlerDelegate(_ =>
        {
            SetOkState(PublisherSubscriberClientState.Connected);
        });
        // A failed connection and a disconnection (below) both defer to EvaluateStorage, which
        // picks between ConnectionLost and an error.
        _client.ConnectingFailedHandler = new ConnectingFailedHandlerDelegate(_ =>
        {
            EvaluateStorage();
        });
        _client.DisconnectedHandler = new MqttClientDisconnectedHandlerDelegate(args =>
        {
            DisconnectReason = args.ReasonCode;
            EvaluateStorage();
        });
        // Uses SetOkState, so Error becomes None while State shows MessageInError. The list
        // overload of Publish later returns State to Connected once the queue falls below 98
        // percent of its limit.
        _client.ApplicationMessageSkippedHandler =
            new ApplicationMessageSkippedHandlerDelegate(_ => SetOkState(PublisherSubscriberClientState.MessageInError));
    }

    /// <summary>
    /// Example: broker lost with storage whose State is not Error gives ConnectionLost, a warning
    /// in CheckLiveness. With storage in Error it gives InError with NoAvailableStorage, and with
    /// no storage InError with NoStorage. The early return keeps a late storage event from
    /// overwriting Connected.
    /// </summary>
    private void EvaluateStorage()
    {
        if (_client.IsConnected)
        {
            return;
        }
        
        if (Storage != null)
        {
            if (Storage.State != MqttClientStorageState.Error)
            {
                SetOkState(PublisherSubscriberClientState.ConnectionLost);
            }
            else
            {
                SetError(MqttClientErrorType.NoAvailableStorage, null);
            }
        }
        else
        {
            SetError(MqttClientErrorType.NoStorage, null);
        }
    }

    /// <summary>
    /// Error and ExceptionError are assigned before State, so StateChanged handlers read the new
    /// values.
    /// </summary>
    private void SetError(MqttClientErrorType type, Exception e)
    {
        Error = type;
        ExceptionError = e;
        State = PublisherSubscriberClientState.InError;
    }

    /// <summary>
    /// Error is cleared before State changes, so StateChanged handlers already read None.
    /// </summary>
    private void SetOkState(PublisherSubscriberClientState state)
    {
        Error = MqttClientErrorType.None;
        ExceptionError = null;
        State = state;
    }

    private void SetOfflineState(PublisherSubscriberClientState state)
    {
        State = state;
        Error = MqttClientErrorType.None;
        ExceptionError = null;
    }

    /// <summary>
    /// A topic can match several keys. For example "a/b" matches both "^a/[^\/]+$" from "a/+" and
    /// "^a/.+$" from "a/#", so several handlers may run for one message. Exceptions thrown while
    /// building or invoking a handler leave this method, so later keys are not tried and the
    /// not-handled event is not raised.
    /// </summary>
    private void MessageReceivedHandlerInternal(MqttApplicationMessageReceivedEventArgs args)
    {
        var mqttMessage = new MqttMessage(args);

        // fire global event
        MessageReceived?.Invoke(mqttMessage);

        var handled = false;
        // fire handler event
        foreach (var key in _messageReceivedDelegates.Keys)
        {
            if (Regex.IsMatch(mqttMessage.Topic, key))
            {
                var receivedDelegate = _messageReceivedDelegates[key];

                // The retain setting comes from the latest subscription recorded with the plain
                // topic stored alongside the handler.
                var subscription = _subscribedTopics.Last(v => v.Item2 == receivedDelegate.Item3);

                // Retained messages reach a handler only if that subscription asked for retain.
                // The short Subscribe overload passes false, so a retained message there is
                // skipped and, unless another key handles it, raised as not handled.
                if (!args.ApplicationMessage.Retain || subscription.Item3)
                {
                    handled |= CallMessageReceivedDelegate(key, mqttMessage);
                }
            }
        }

        if (!handled)
        {
            MessageReceivedNotHandled?.Invoke(mqttMessage);
        }
    }

    /// <summary>
    /// Returns false when the key is gone or its delegate is null, which is what remains after
    /// Unsubscribe removes the last handler. For RawPayload the bytes are wrapped directly. Any
    /// other type is deserialized from JSON through TryDeserializeMessage, closed over the stored
    /// type at run time. A null result, a delegate of another type or a missing Invoke method
    /// throws MqttMessageReceivedException.
    /// </summary>
    private bool CallMessageReceivedDelegate(string key, MqttMessage mqttMessage)
    {
        if (!_messageReceivedDelegates.ContainsKey(key))
        {
            return false;
        }
        
        var receivedDelegate = _messageReceivedDelegates[key];
        var type = receivedDelegate.Item1;
        var handler = receivedDelegate.Item2;
        
        if (handler == null)
        {
            return false;
        }

        object instance;
        if (type == typeof(RawPayload))
        {
            instance = new RawPayload()
            {
                Payload = mqttMessage.Payload
            };
        }
        else
        {
            // Looked up by its name as a string, so renaming TryDeserializeMessage breaks this
            // only at run time.
            var deserializeMethod = typeof(MqttClient)
                .GetMethod("TryDeserializeMessage", BindingFlags.NonPublic | BindingFlags.Instance)?
                .MakeGenericMethod(type);
            
            if (deserializeMethod == null)
            {
                throw new MqttMessageReceivedException(
                    type,
                    "Unable to make generic method TryDeserializeMessage");
            }

            instance = deserializeMethod.Invoke(this, new object[] { mqttMessage.Message });
            
            if (instance == null)
            {
                // Malformed JSON on a typed subscription ends here, because TryDeserializeMessage
                // turns every serializer failure into null.
                throw new MqttMessageReceivedException(
                    type,
                    "Unable to deserialize message");
            }
        }

        var delegateType = typeof(PayloadHandler<>)
            .MakeGenericType(type);

        // SubscribeHandler always stores a PayloadHandler of the same type it records, so the two
        // agree unless the dictionary is changed elsewhere.
        if (delegateType != handler.GetType())
        {
            throw new MqttMessageReceivedException(
                type,
                "Error while getting message handler");
        }
        
        var invokeMethod = delegateType.GetMethod("Invoke", BindingFlags.Public | BindingFlags.Instance);
        if (invokeMethod == null)
        {
            throw new MqttMessageReceivedException(
                type,
                "Unable to make generic method Invoke");
        }
        
        // Through MethodInfo.Invoke, an exception thrown by the handler arrives wrapped in a
        // TargetInvocationException.
        invokeMethod.Invoke(handler, new[] { instance });

        return true;
    }

    /// <summary>
    /// Any serializer exception is swallowed, so null is the only failure signal. The class and
    /// new() constraints match those on the subscribe methods, which is what lets MakeGenericMethod
    /// succeed.
    /// </summary>
    private T TryDeserializeMessage<T>(string message) where T : class, new()
    {
        try
        {
            // Try json
            var deserializer = new JsonSerializer<T>();
            return deserializer.FromJsonString(message);
        }
        catch
        {
            // ignored
        }

        return null;
    }

    /// <summary>
    /// Returns at once if already started, so a cleanSession value passed then is ignored. State
    /// becomes Connecting before the options are built. StartAsync only starts the managed client,
    /// and Connected arrives later through the connected callback.
    /// </summary>
    public async Task Connect(bool? cleanSession = null)
    {
        if (IsStarted)
        {
            return;
        }

        SetOkState(PublisherSubscriberClientState.Connecting);
        
        if (cleanSession != null)
        {
            NonPersistentSession = cleanSession.Value;
        }

        var mqttClientOptionsBuilder = new MqttClientOptionsBuilder()
            .WithClientId(ClientId)
            .WithProtocolVersion(MqttProtocolVersion.V311)
            .WithTcpServer(_scope.ServerUrl, _scope.Port)
            .WithCommunicationTimeout(TimeOutSpan)
            .WithCleanSession(NonPersistentSession);
        
        // TLS is enabled only when a certificate path is set. The same file is put in Certificates
        // and also serves as the only trusted root in ValidateBrokerCertificate.
        if (_scope.CertificatePath != null)
        {
            mqttClientOptionsBuilder.WithTls(new MqttClientOptionsBuilderTlsParameters()
            {
                Certificates = new List<X509Certificate>()
                {
                    new X509Certificate(_scope.CertificatePath)
                },
                UseTls = true,
                AllowUntrustedCertificates = false,
                IgnoreCertificateRevocationErrors = false,
                CertificateValidationHandler = ValidateBrokerCertificate
            });
        }
        
        if (_credentials != null)
        {
            mqttClientOptionsBuilder.WithCredentials(_credentials.Client, _credentials.Password);
        }
        
        // Storage is passed even when null, and the managed client retries the connection every 5
        // seconds.
        var managedMqttClientOptions = new ManagedMqttClientOptionsBuilder()
            .WithAutoReconnectDelay(TimeSpan.FromSeconds(5))
            .WithStorage(Storage)
            .WithClientOptions(mqttClientOptionsBuilder)
            .Build();
            
        await _client.StartAsync(managedMqttClientOptions);
    }

    /// <summary>
    /// Example: a broker certificate issued by the CA in CertificatePath fails the system chain
    /// with RemoteCertificateChainErrors alone. The custom chain, trusting just that root and
    /// skipping revocation, then builds and returns true. If a name mismatch is also flagged, the
    /// combined value is not equal to chain errors alone, so the result is false without any chain
    /// build.
    /// </summary>
    private bool ValidateBrokerCertificate(MqttClientCertificateValidationCallbackContext context)
    {
        if (context.SslPolicyErrors == SslPolicyErrors.None)
        {
            return true;
        }

        if (context.SslPolicyErrors != SslPolicyErrors.RemoteCertificateChainErrors || context.Certificate == null)
        {
            return false;
        }

        using var root = new X509Certificate2(_scope.CertificatePath);
        using var certificate = new X509Certificate2(context.Certificate);
        using var chain = new X509Chain();
        chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
        chain.ChainPolicy.CustomTrustStore.Add(root);
        chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
        return chain.Build(certificate);
    }

    /// <summary>
    /// State is not set here, but the disconnected callback that follows may change it through
    /// EvaluateStorage.
    /// </summary>
    public async Task Disconnect()
    {
        await _client.StopAsync();
    }

    /// <summary>
    /// Every item is serialized before anything is sent, so one failing item throws
    /// MqttPublishException and nothing from the list is published. After sending, MessageInError
    /// is re-checked. Example: with MaxPendingMessages 1000 the limit is 980, so 979 pending gives
    /// Connected and 980 keeps MessageInError.
    /// </summary>
    public async Task Publish<T>(string topic, MqttQualityOfService qualityOfService, List<T> payload)
        where T : class, new()
    {
        var payloads = new List<string>();
        var rawPayloads = new List<byte[]>();
        
        if (typeof(T) == typeof(RawPayload))
        {
            // A null item yields a null payload here instead of being skipped.
            rawPayloads.AddRange(payload.Select(p => (p as RawPayload)?.Payload));
        }
        else
        {
            foreach (var p in payload)
            {
                try
                {
                    // Serialize with json
                    var serializer = new JsonSerializer<T>();
                    payloads.Add(serializer.ToJsonString(p));
                }
                catch
                {
                    throw new MqttPublishException(topic, "Unable to serialize payload");
                }
            }
        }

        await Publish(topic, qualityOfService, payloads, rawPayloads);

        if (State == PublisherSubscriberClientState.MessageInError)
        {
            SetOkState(_client.PendingApplicationMessagesCount >= _client.Options.MaxPendingMessages * 0.98
                ? PublisherSubscriberClientState.MessageInError
                : PublisherSubscriberClientState.Connected);
        }
    }

    /// <summary>
    /// If the client was not started, it is started just for this batch and stopped again once the
    /// batch has left the queue, or after the communication timeout. String payloads are queued
    /// before raw ones. These messages are never retained.
    /// </summary>
    public async Task Publish(string topic, MqttQualityOfService qualityOfService, List<string> payloads, List<byte[]> rawPayloads)
    {
        // IsStarted, not IsConnected, decides whether this call starts and later stops the client.
        var alreadyConnected = IsStarted;
        
        if (!alreadyConnected)
        {
            await Connect();
        }

        var mqttApplicationMessages = new List<MqttApplicationMessage>();

        foreach (var payload in payloads)
        {
            var message = new MqttApplicationMessageBuilder()
                .WithTopic(topic)
                .WithPayload(payload)
                .WithQualityOfServiceLevel(Convert(qualityOfService))
                .Build();

            mqttApplicationMessages.Add(message);
        }
        
        foreach (var payload in rawPayloads)
        {
            var message = new MqttApplicationMessageBuilder()
                .WithTopic(topic)
                .WithPayload(payload)
                .WithQualityOfServiceLevel(Convert(qualityOfService))
                .Build();

            mqttApplicationMessages.Add(message);
        }
        
        await _client.PublishAsync(mqttApplicationMessages);

        if (!alreadyConnected)
        {
            // Polls every 10 ms until the queue is empty or TimeOutSpan has passed. The client is
            // stopped after that in either case, even if messages are still queued.
            var sendEnd = DateTime.UtcNow + TimeOutSpan;
            while (HasMessageInQueue && DateTime.UtcNow < sendEnd)
            {
                await Task.Delay(10);
            }

            await Disconnect();
        }
    }

    /// <summary>
    /// The RawPayload check uses the runtime type, so a RawPayload passed as a base type still goes
    /// out as bytes. A serialization failure throws MqttPublishException without the inner
    /// exception.
    /// </summary>
    public async Task Publish<T>(string topic, MqttQualityOfService qualityOfService, T payload, bool retain = false)
        where T : class, new()
    {
        var rawPayload = payload as RawPayload;
        if (rawPayload != null)
        {
            await PublishBytes(topic, qualityOfService, rawPayload.Payload, retain);
            return;
        }
        
        string message;
        try
        {
            // Serialize with json
            var serializer = new JsonSerializer<T>();
            message = serializer.ToJsonString(payload);
        }
        catch
        {
            throw new MqttPublishException(topic, "Unable to serialize payload");
        }

        await PublishString(topic, qualityOfService, message, retain);
    }

    /// <summary>
    /// Unlike the batch Publish, a client started here stays started. Any reason code other than
    /// Success is thrown with its reason string.
    /// </summary>
    public async Task PublishString(string topic, MqttQualityOfService qualityOfService, string payload,
        bool retain = false)
    {
        if (!IsStarted)
        {
            await Connect();
        }

        var message = new MqttApplicationMessageBuilder()
            .WithTopic(topic)
            .WithPayload(payload)
            .WithQualityOfServiceLevel(Convert(qualityOfService))
            .WithRetainFlag(retain)
            .Build();

        var result = await _client.PublishAsync(message);

        if (result.ReasonCode != MqttClientPublishReasonCode.Success)
        {
            throw new MqttPublishException(topic, $"{result.ReasonCode}, {result.ReasonString}");
        }
    }

    /// <summary>
    /// Same flow as PublishString, but for a byte payload.
    /// </summary>
    public async Task PublishBytes(string topic, MqttQualityOfService qualityOfService, byte[] payload,
        bool retain = false)
    {
        if (!IsStarted)
        {
            await Connect();
        }

        var message = new MqttApplicationMessageBuilder()
            .WithTopic(topic)
            .WithPayload(payload)
            .WithQualityOfServiceLevel(Convert(qualityOfService))
            .WithRetainFlag(retain)
            .Build();

        var result = await _client.PublishAsync(message);

        if (result.ReasonCode != MqttClientPublishReasonCode.Success)
        {
            throw new MqttPublishException(topic, $"{result.ReasonCode}, {result.ReasonString}");
        }
    }

    /// <summary>
    /// The topic is recorded before the handler and server steps, and each call appends a new
    /// entry. The receive path reads the retain flag from the latest entry for that topic.
    /// </summary>
    public async Task Subscribe<T>(string topic, MqttQualityOfService qualityOfService,
        PayloadHandler<T> handler = null,
        bool retain = true) where T : class, new()
    {
        _subscribedTopics.Add((null, topic, retain));
        SubscribeHandler(topic, handler);
        await SubscribeServer(topic, qualityOfService);
    }

    /// <summary>
    /// The broker gets "$share/group/topic", but the handler is keyed by the plain topic, because
    /// delivered messages carry the plain topic. Example: group "g" and topic "a/+" subscribe
    /// "$share/g/a/+" under key "^a/[^\/]+$".
    /// </summary>
    public async Task SubscribeShared<T>(string group, string topic, MqttQualityOfService qualityOfService,
        PayloadHandler<T> handler = null,
        bool retain = true) where T : class, new()
    {
        var fullTopic = "$share/" + group + "/" + topic;
        _subscribedTopics.Add((group, topic, retain));
        SubscribeHandler(topic, handler);
        await SubscribeServer(fullTopic, qualityOfService);
    }

    /// <summary>
    /// Validation runs on the full topic, so "$share/g/#" passes, because it is neither "#" nor
    /// contains "/#/".
    /// </summary>
    private async Task SubscribeServer(string topic, MqttQualityOfService qualityOfService)
    {
        if (!IsValidTopic(topic, out var reason))
        {
            throw new MqttSubscribeException(topic, reason);
        }

        await _client.SubscribeAsync(topic, Convert(qualityOfService));
    }

    /// <summary>
    /// A null handler registers nothing, so matching messages reach only the global events. The
    /// same key with another payload type throws. A null delegate left by Unsubscribe is replaced.
    /// Otherwise the handler is removed and added again, so subscribing the same handler twice
    /// still invokes it once per message.
    /// </summary>
    private void SubscribeHandler<T>(string topic, PayloadHandler<T> handler) where T : class, new()
    {
        if (handler == null)
        {
            return;
        }

        var key = GetRegexFromTopic(topic);

        if (!_messageReceivedDelegates.ContainsKey(key))
        {
            _messageReceivedDelegates.Add(key, (typeof(T), handler, topic));
        }
        else
        {
            var current = _messageReceivedDelegates[key];
            var currentType = current.Item1;
            var currentDelegate = current.Item2;

            if (typeof(T) != currentType)
            {
                throw new MqttSubscribeException(topic, typeof(T),
                    $"A subscription already exists on this topic with a different type : {currentType.Name}");
            }

            if (currentDelegate == null)
            {
                _messageReceivedDelegates[key] = (currentType, handler, topic);
            }
            else
            {
                if (currentDelegate is not PayloadHandler<T> currentHandler)
                {
                    throw new MqttSubscribeException(topic, currentType, $"Failed to cast current delegate to {typeof(PayloadHandler<T>).Name}");
                }

                currentHandler -= handler;
                currentHandler += handler;
                
                _messageReceivedDelegates[key] = (currentType, currentHandler, topic);
            }
        }
    }

    public Task SubscribeWithFullMessageInformation<TPayload, TFlowMessage>(string topic,
        PayloadHandler<TPayload, TFlowMessage> handler = null)
        where TPayload : class, new()
        where TFlowMessage : class, new()
    {
        throw new NotSupportedException();
    }

    public async Task Unsubscribe<T>(string topic, PayloadHandler<T> handler = null)
        where T : class, new()
    {
        await UnsubscribeCommon<T>(null, topic, handler);
    }

    public async Task UnsubscribeShared<T>(string group, string topic, PayloadHandler<T> handler = null)
        where T : class, new()
    {
        await UnsubscribeCommon(group, topic, handler);
    }

    /// <summary>
    /// Throws when the client is not started, even for a plain topic. With a null handler or no
    /// entry, the server unsubscribe happens and any dictionary entry stays. Otherwise the handler
    /// is removed, and the server is unsubscribed only when no delegate remains. The entry is kept
    /// with a null delegate, and _subscribedTopics is never changed here.
    /// </summary>
    private async Task UnsubscribeCommon<T>(string group, string topic, PayloadHandler<T> handler)
        where T : class, new()
    {
        var fullTopic = !string.IsNullOrEmpty(group) ? "$share/" + group + "/" + topic : topic;

        if (!_client.IsStarted)
        {
            throw new MqttUnsubscribeException(fullTopic, typeof(T),
                "Unable to unsubscribe, client not connected");
        }
        
        var key = GetRegexFromTopic(topic);

        if (handler == null || !_messageReceivedDelegates.ContainsKey(key))
        {
            await UnsubscribeInternal(fullTopic);
            return;
        }

        var current = _messageReceivedDelegates[key];
        var currentType = current.Item1;
        var currentDelegate = current.Item2;

        if (typeof(T) != currentType)
        {
            throw new MqttUnsubscribeException(fullTopic, typeof(T),
                $"Unable to unsubscribe, a subscription already exists on this topic with a different type : {currentType.Name}");
        }

        if (currentDelegate == null)
        {
            await UnsubscribeInternal(fullTopic);
        }
        else
        {
            if (currentDelegate is not PayloadHandler<T> currentHandler)
            {
                throw new MqttSubscribeException(fullTopic, currentType,
                    $"Unable to unsubscribe, failed to cast current delegate to {typeof(PayloadHandler<T>).Name}");
            }
            
            currentHandler -= handler;
            _messageReceivedDelegates[key] = (currentType, currentHandler, topic);
            
            if (currentHandler == null)
            {
                await UnsubscribeInternal(fullTopic);
            }
        }
    }
    
    private async Task UnsubscribeInternal(string topic)
    {
        await _client.UnsubscribeAsync(topic);
    }

    /// <summary>
    /// Goes over every recorded subscription, duplicates included, removing its handler entry and
    /// unsubscribing its full topic. The list is not cleared, so a later UnsubscribeAll repeats the
    /// same calls, and unlike UnsubscribeCommon it does not check IsStarted first.
    /// </summary>
    public async Task UnsubscribeAll()
    {
        foreach (var subscribedTopic in _subscribedTopics)
        {
            var group = subscribedTopic.Item1;
            var topic = subscribedTopic.Item2;
            
            _messageReceivedDelegates.Remove(GetRegexFromTopic(topic));

            var fullTopic = topic;
            if (!string.IsNullOrEmpty(group))
            {
                fullTopic = "$share/" + group + "/" + topic;
            }
            
            await UnsubscribeInternal(fullTopic);
        }
    }

    public bool IsConnected => _client?.IsConnected ?? false;

    /// <summary>
    /// Read by the batch Publish to know when its queue has drained.
    /// </summary>
    public bool HasMessageInQueue => _client.PendingApplicationMessagesCount > 0;

    /// <summary>
    /// IsDisposed is set before stopping, so it is true while the stop is still running. The
    /// storage is let go, so it no longer reaches this client.
    /// </summary>
    public void Dispose()
    {
        IsDisposed = true;

        _client.StopAsync().GetAwaiter().GetResult();
        _client?.Dispose();
        Storage = null;
    }

    /// <summary>
    /// Only two shapes are rejected: "#" on its own and "#" as a middle level. Trailing forms such
    /// as "a/#" are allowed.
    /// </summary>
    private bool IsValidTopic(string topic, out string reason)
    {
        if (topic.Contains("/#/"))
        {
            reason = "Invalid sub-topic: '#'";
            return false;
        }

        if (topic == "#")
        {
            reason = "Forbidden topic: '#'";
            return false;
        }

        reason = null;
        return true;
    }

    /// <summary>
    /// Turns an MQTT topic filter into an anchored regex used as the handler key. Escaping first
    /// keeps dots and other characters literal. For example, "a/+/c" becomes "^a/[^\/]+/c$",
    /// "+/c" becomes "^[^\/]+/c$" and "a/#" becomes "^a/.+$"; the latter matches "a/b/c" but not "a".
    /// </summary>
    internal string GetRegexFromTopic(string topic)
    {
        var s = Regex.Escape(topic);
        // Replaced one at a time because adjacent "+" levels share a slash. In "a/+/+/c" the
        // second "/\+/" only appears after the first has been rewritten, and the inserted text
        // never contains "/\+/", so the loop ends.
        while (s.Contains(@"/\+/"))
        {
            s = s.ReplaceFirst(@"/\+/", @"/[^\/]+/");
        }

        if (s == @"\+" || s.StartsWith(@"\+/"))
        {
            // A leading level matches exactly one segment too.
            s = @"[^\/]+" + s.Substring(2);
        }

        // Substring drops only the escaped "\+" and keeps the slash, so "a/+" becomes "a/[^\/]+".
        if (s.EndsWith(@"/\+"))
        {
            s = s.Substring(0, s.Length - 2) + @"[^\/]+";
        }

        if (s.EndsWith(@"/\#"))
        {
            s = s.Substring(0, s.Length - 2) + @".+";
        }

        return "^" + s + "$";
    }

    /// <summary>
    /// The numeric value passes through unchanged, so the members of MqttQualityOfService must line
    /// up with MQTT levels 0 to 2.
    /// </summary>
    private MqttQualityOfServiceLevel Convert(MqttQualityOfService qos)
    {
        return (MqttQualityOfServiceLevel)qos;
    }
    

    /// <summary>
    /// Connected carries no message. ConnectionLost reports the storage state, which is null
    /// without storage, though EvaluateStorage never gives ConnectionLost when there is none.
    /// InError reports the error type rather than any exception text.
    /// </summary>
    public LivenessResult CheckLiveness()
    {
        switch (State)
        {
            case PublisherSubscriberClientState.Undefined:
            case PublisherSubscriberClientState.Connecting:
                return new LivenessResult
                {
                    State = LivenessState.Active,
                    Message = State.ToString()
                };
            case PublisherSubscriberClientState.Connected:
                return new LivenessResult
                {
                    State = LivenessState.Active
                };
            case PublisherSubscriberClientState.ConnectionLost:
                return new LivenessResult
                {
                    State = LivenessState.Warning,
                    Message = Storage?.State.ToString()
                };
            case PublisherSubscriberClientState.MessageInError:
                return new LivenessResult
                {
                    State = LivenessState.Warning,
                    Message = State.ToString()
                };
            case PublisherSubscriberClientState.InError:
                return new LivenessResult
                {
                    State = LivenessState.Inactive,
                    Message = Error.ToString()
                };
            default:
                return new LivenessResult
                {
                    Message = "Unknown",
                    State = LivenessState.Inactive
                };
        }
    }

    public Task<LivenessResult> CheckLivenessAsync()
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// This and the next two overloads fix QoS to AtLeastOnce and never retain.
    /// </summary>
    public async Task Publish<T>(string topic, T payload)
        where T : class, new()
    {
        await Publish(topic, MqttQualityOfService.AtLeastOnce, payload);
    }

    public async Task Publish(string topic, byte[] payload)
    {
        await PublishBytes(topic, MqttQualityOfService.AtLeastOnce, payload);
    }

    public async Task Publish(string topic, string payload)
    {
        await PublishString(topic, MqttQualityOfService.AtLeastOnce, payload);
    }

    /// <summary>
    /// Passes retain false, unlike the longer Subscribe overload whose default is true, so retained
    /// messages are not delivered to this handler.
    /// </summary>
    public async Task Subscribe<T>(string topic, PayloadHandler<T> handler = null)
        where T : class, new()
    {
        await Subscribe(topic, MqttQualityOfService.AtLeastOnce, handler, false);
    }
}
