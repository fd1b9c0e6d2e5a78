// Stands in for the MQTTnet 3 API of MQTTnet.Extensions.ManagedClient (interfaces, options, queued
// messages, events and handlers), handing on to the served MQTTnet 5 package, reached through `extern alias Mqtt5`.
extern alias Mqtt5;

using MQTTnet.Client.Connecting;
using MQTTnet.Client.Disconnecting;
using MQTTnet.Client.Options;
using MQTTnet.Protocol;
using M5 = Mqtt5::MQTTnet;

namespace MQTTnet.Extensions.ManagedClient;

/// <summary>
/// A client that keeps itself connected: messages are queued and sent once connected, and
/// subscriptions are sent again after a reconnect.
/// </summary>
public interface IManagedMqttClient : IApplicationMessageReceiver, IApplicationMessagePublisher, IDisposable
{
    bool IsStarted { get; }
    bool IsConnected { get; }
    int PendingApplicationMessagesCount { get; }
    IManagedMqttClientOptions Options { get; }

    IMqttClientConnectedHandler ConnectedHandler { get; set; }
    IMqttClientDisconnectedHandler DisconnectedHandler { get; set; }
    IConnectingFailedHandler ConnectingFailedHandler { get; set; }
    ISynchronizingSubscriptionsFailedHandler SynchronizingSubscriptionsFailedHandler { get; set; }
    IApplicationMessageSkippedHandler ApplicationMessageSkippedHandler { get; set; }

    Task StartAsync(IManagedMqttClientOptions options);
    Task StopAsync();
    Task SubscribeAsync(IEnumerable<MqttTopicFilter> topicFilters);
    Task UnsubscribeAsync(IEnumerable<string> topics);
}

public interface IManagedMqttClientOptions
{
    TimeSpan AutoReconnectDelay { get; }
    int MaxPendingMessages { get; }
    IManagedMqttClientStorage? Storage { get; }
}

public class ManagedMqttClientOptions : IManagedMqttClientOptions
{
    public TimeSpan AutoReconnectDelay { get; set; } = TimeSpan.FromSeconds(5);

    /// <summary>
    /// No caller sets a limit: every published message is queued.
    /// </summary>
    public int MaxPendingMessages { get; } = int.MaxValue;

    public IManagedMqttClientStorage? Storage { get; set; }

    internal M5.MqttClientOptions? ClientOptions { get; set; }
}

public class ManagedMqttClientOptionsBuilder
{
    private readonly ManagedMqttClientOptions _options = new();
    private MqttClientOptionsBuilder? _clientOptionsBuilder;

    public ManagedMqttClientOptionsBuilder WithAutoReconnectDelay(TimeSpan value)
    {
        _options.AutoReconnectDelay = value;
        return this;
    }

    public ManagedMqttClientOptionsBuilder WithStorage(IManagedMqttClientStorage? value)
    {
        _options.Storage = value;
        return this;
    }

    public ManagedMqttClientOptionsBuilder WithClientOptions(MqttClientOptionsBuilder builder)
    {
        _clientOptionsBuilder = builder;
        return this;
    }

    public ManagedMqttClientOptions Build()
    {
        if (_clientOptionsBuilder == null)
        {
            throw new InvalidOperationException("Give the client options first (WithClientOptions).");
        }

        _options.ClientOptions = _clientOptionsBuilder.Mqtt5Builder.Build();
        return _options;
    }
}

/// <summary>
/// Keeps the queue of messages not yet sent. Save gets the whole queue each time it changes; Load
/// runs once when the client starts.
/// </summary>
public interface IManagedMqttClientStorage
{
    Task SaveQueuedMessagesAsync(IList<ManagedMqttApplicationMessage> messages);
    Task<IList<ManagedMqttApplicationMessage>> LoadQueuedMessagesAsync();
}

public class ManagedMqttApplicationMessage
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public MqttApplicationMessage ApplicationMessage { get; set; }
}

public static class MqttFactoryExtensions
{
    public static IManagedMqttClient CreateManagedMqttClient(this IMqttFactory factory)
    {
        // A factory other than MqttFactory is not asked for a client here: a new MQTTnet 5 factory
        // makes it, whereas MQTTnet 3 calls CreateMqttClient on the factory given.
        var mqtt5Factory = (factory as MqttFactory)?.Factory ?? new M5.MqttClientFactory();
        return new ManagedMqttClient(mqtt5Factory.CreateMqttClient());
    }
}

public static class ManagedMqttClientExtensions
{
    public static Task SubscribeAsync(this IManagedMqttClient client, string topic,
        MqttQualityOfServiceLevel qualityOfServiceLevel = MqttQualityOfServiceLevel.AtMostOnce)
    {
        return client.SubscribeAsync([new MqttTopicFilter { Topic = topic, QualityOfServiceLevel = qualityOfServiceLevel }]);
    }

    public static Task UnsubscribeAsync(this IManagedMqttClient client, params string[] topics)
    {
        return client.UnsubscribeAsync((IEnumerable<string>)topics);
    }
}

public class ManagedProcessFailedEventArgs : EventArgs
{
    public ManagedProcessFailedEventArgs(Exception exception)
    {
        Exception = exception;
    }

    public Exception Exception { get; }
}

/// <summary>
/// The type of the skipped-message handler GarteNia sets; no message is ever skipped (the queue has no limit).
/// </summary>
public class ApplicationMessageSkippedEventArgs : EventArgs
{
}

public interface IConnectingFailedHandler
{
    Task HandleConnectingFailedAsync(ManagedProcessFailedEventArgs eventArgs);
}

public interface ISynchronizingSubscriptionsFailedHandler
{
    Task HandleSynchronizingSubscriptionsFailedAsync(ManagedProcessFailedEventArgs eventArgs);
}

public interface IApplicationMessageSkippedHandler
{
    Task HandleApplicationMessageSkippedAsync(ApplicationMessageSkippedEventArgs eventArgs);
}

public class ConnectingFailedHandlerDelegate : IConnectingFailedHandler
{
    private readonly Action<ManagedProcessFailedEventArgs> _handler;

    public ConnectingFailedHandlerDelegate(Action<ManagedProcessFailedEventArgs> handler)
    {
        _handler = handler ?? throw new ArgumentNullException(nameof(handler));
    }

    public Task HandleConnectingFailedAsync(ManagedProcessFailedEventArgs eventArgs)
    {
        _handler(eventArgs);
        return Task.CompletedTask;
    }
}

public class SynchronizingSubscriptionsFailedHandlerDelegate : ISynchronizingSubscriptionsFailedHandler
{
    private readonly Action<ManagedProcessFailedEventArgs> _handler;

    public SynchronizingSubscriptionsFailedHandlerDelegate(Action<ManagedProcessFailedEventArgs> handler)
    {
        _handler = handler ?? throw new ArgumentNullException(nameof(handler));
    }

    public Task HandleSynchronizingSubscriptionsFailedAsync(ManagedProcessFailedEventArgs eventArgs)
    {
        _handler(eventArgs);
        return Task.CompletedTask;
    }
}

public class ApplicationMessageSkippedHandlerDelegate : IApplicationMessageSkippedHandler
{
    private readonly Action<ApplicationMessageSkippedEventArgs> _handler;

    public ApplicationMessageSkippedHandlerDelegate(Action<ApplicationMessageSkippedEventArgs> handler)
    {
        _handler = handler ?? throw new ArgumentNullException(nameof(handler));
    }

    public Task HandleApplicationMessageSkippedAsync(ApplicationMessageSkippedEventArgs eventArgs)
    {
        _handler(eventArgs);
        return Task.CompletedTask;
    }
}
