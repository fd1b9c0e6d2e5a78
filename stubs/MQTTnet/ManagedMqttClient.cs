// Stands in for the MQTTnet 3 managed client (MQTTnet.Extensions.ManagedClient.ManagedMqttClient),
// handing on to the served MQTTnet 5 client, reached through `extern alias Mqtt5`.
extern alias Mqtt5;

using MQTTnet.Client.Connecting;
using MQTTnet.Client.Disconnecting;
using MQTTnet.Client.Publishing;
using MQTTnet.Client.Receiving;
using MQTTnet.Exceptions;
using MQTTnet.Protocol;
using M5 = Mqtt5::MQTTnet;

namespace MQTTnet.Extensions.ManagedClient;

/// <summary>
/// Runs one loop per start over an MQTTnet 5 client: (re)connects, waiting AutoReconnectDelay after
/// a failed attempt; sends pending subscribe/unsubscribe requests, and every subscription again
/// after a reconnect without a kept session; then sends the queued messages in order, each removed
/// from the queue (and the storage) once the broker acknowledged it. Publish only queues.
/// </summary>
public sealed class ManagedMqttClient : IManagedMqttClient
{
    private static readonly TimeSpan ConnectionCheckInterval = TimeSpan.FromSeconds(1);

    private readonly M5.IMqttClient _client;
    private readonly List<ManagedMqttApplicationMessage> _queue = new();
    private readonly SemaphoreSlim _queueLock = new(1, 1);
    private readonly SemaphoreSlim _wake = new(0);

    // All wanted subscriptions, and the changes not yet sent; guarded by locking _subscriptions.
    private readonly Dictionary<string, MqttQualityOfServiceLevel> _subscriptions = new();
    private readonly Dictionary<string, MqttQualityOfServiceLevel> _toSubscribe = new();
    private readonly HashSet<string> _toUnsubscribe = new();

    private CancellationTokenSource? _stop;
    private Task? _loop;

    internal ManagedMqttClient(M5.IMqttClient client)
    {
        _client = client;
        _client.ConnectedAsync += _ => Raise(() => ConnectedHandler?.HandleConnectedAsync(new MqttClientConnectedEventArgs()));
        _client.DisconnectedAsync += e => Raise(() => DisconnectedHandler?.HandleDisconnectedAsync(
            new MqttClientDisconnectedEventArgs((MqttClientDisconnectReason)e.Reason)));
        _client.ApplicationMessageReceivedAsync += e => Raise(() => ApplicationMessageReceivedHandler?.HandleApplicationMessageReceivedAsync(
            new MqttApplicationMessageReceivedEventArgs(e.ClientId, MqttApplicationMessage.FromMqtt5(e.ApplicationMessage))));
    }

    public bool IsStarted => _stop != null;
    public bool IsConnected => _client.IsConnected;
    public int PendingApplicationMessagesCount => _queue.Count;
    public IManagedMqttClientOptions Options { get; private set; }

    public IMqttClientConnectedHandler ConnectedHandler { get; set; }
    public IMqttClientDisconnectedHandler DisconnectedHandler { get; set; }
    public IMqttApplicationMessageReceivedHandler ApplicationMessageReceivedHandler { get; set; }
    public IConnectingFailedHandler ConnectingFailedHandler { get; set; }
    public ISynchronizingSubscriptionsFailedHandler SynchronizingSubscriptionsFailedHandler { get; set; }
    public IApplicationMessageSkippedHandler ApplicationMessageSkippedHandler { get; set; }

    /// <summary>
    /// Loads the stored queue and starts the loop; it does not wait for the connection.
    /// </summary>
    public async Task StartAsync(IManagedMqttClientOptions options)
    {
        if (options is not ManagedMqttClientOptions { ClientOptions: not null } managedOptions)
        {
            throw new ArgumentException("Start needs options holding the client options.", nameof(options));
        }

        if (_stop != null)
        {
            throw new InvalidOperationException("This client runs already.");
        }

        Options = managedOptions;

        if (managedOptions.Storage != null)
        {
            var stored = await managedOptions.Storage.LoadQueuedMessagesAsync() ?? [];
            await _queueLock.WaitAsync();
            try
            {
                _queue.AddRange(stored.Where(m => _queue.All(q => q.Id != m.Id)));
            }
            finally
            {
                _queueLock.Release();
            }
        }

        _stop = new CancellationTokenSource();
        var stop = _stop.Token;
        _loop = Task.Run(() => RunAsync(managedOptions, stop));
    }

    /// <summary>
    /// Ends the loop and disconnects. The in-memory queue and the subscriptions are dropped; the
    /// storage keeps what it last saved.
    /// </summary>
    public async Task StopAsync()
    {
        var stop = _stop;
        _stop = null;
        stop?.Cancel();

        await _queueLock.WaitAsync();
        _queue.Clear();
        _queueLock.Release();

        if (_loop != null)
        {
            await _loop;
            _loop = null;
        }

        stop?.Dispose();
    }

    /// <summary>
    /// Queues the message (and saves the queue to the storage) and returns Success at once; the
    /// message is sent when connected.
    /// </summary>
    public async Task<MqttClientPublishResult> PublishAsync(MqttApplicationMessage applicationMessage, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(applicationMessage);
        if (Options == null)
        {
            throw new InvalidOperationException("The managed client was never started.");
        }

        if (string.IsNullOrEmpty(applicationMessage.Topic) || applicationMessage.Topic.IndexOfAny(['+', '#']) >= 0)
        {
            throw new MqttProtocolViolationException($"Nothing can be published to '{applicationMessage.Topic}' (empty or with a wildcard).");
        }

        await _queueLock.WaitAsync(cancellationToken);
        try
        {
            _queue.Add(new ManagedMqttApplicationMessage { ApplicationMessage = applicationMessage });
            await SaveQueueAsync();
        }
        finally
        {
            _queueLock.Release();
        }

        _wake.Release();
        return new MqttClientPublishResult();
    }

    /// <summary>
    /// Records the subscriptions; they reach the broker once connected.
    /// </summary>
    public Task SubscribeAsync(IEnumerable<MqttTopicFilter> topicFilters)
    {
        var filters = topicFilters.ToList();
        if (filters.Any(f => string.IsNullOrEmpty(f.Topic)))
        {
            throw new MqttProtocolViolationException("A topic filter is empty.");
        }

        lock (_subscriptions)
        {
            foreach (var filter in filters)
            {
                _subscriptions[filter.Topic] = _toSubscribe[filter.Topic] = filter.QualityOfServiceLevel;
                _toUnsubscribe.Remove(filter.Topic);
            }
        }

        _wake.Release();
        return Task.CompletedTask;
    }

    public Task UnsubscribeAsync(IEnumerable<string> topics)
    {
        lock (_subscriptions)
        {
            foreach (var topic in topics)
            {
                _subscriptions.Remove(topic);
                _toSubscribe.Remove(topic);
                _toUnsubscribe.Add(topic);
            }
        }

        _wake.Release();
        return Task.CompletedTask;
    }

    public void Dispose()
    {
        _stop?.Cancel();
        _loop?.Wait();
        _client.Dispose();
    }

    private async Task RunAsync(ManagedMqttClientOptions options, CancellationToken stop)
    {
        try
        {
            while (!stop.IsCancellationRequested)
            {
                if (!_client.IsConnected && !await TryConnectAsync(options, stop))
                {
                    await Task.Delay(options.AutoReconnectDelay, stop);
                    continue;
                }

                await SyncSubscriptionsAsync();
                await PublishQueuedAsync(stop);
                await _wake.WaitAsync(ConnectionCheckInterval, stop);
            }
        }
        catch (Exception) when (stop.IsCancellationRequested)
        {
            // Stopped: a connect or publish cut short by the stop (refused, disposed) ends the loop as quietly as a wait.
        }
        finally
        {
            if (_client.IsConnected)
            {
                try
                {
                    using var timeout = new CancellationTokenSource(options.ClientOptions!.Timeout);
                    await _client.DisconnectAsync(new M5.MqttClientDisconnectOptions(), timeout.Token);
                }
                catch (Exception)
                {
                    // The connection is dropped either way.
                }
            }

            lock (_subscriptions)
            {
                _subscriptions.Clear();
                _toSubscribe.Clear();
                _toUnsubscribe.Clear();
            }
        }
    }

    /// <summary>
    /// A refused CONNACK counts as a failure too (MQTTnet 5 returns it without throwing).
    /// </summary>
    private async Task<bool> TryConnectAsync(ManagedMqttClientOptions options, CancellationToken stop)
    {
        try
        {
            var result = await _client.ConnectAsync(options.ClientOptions, stop);
            if (result.ResultCode != M5.MqttClientConnectResultCode.Success)
            {
                throw new MqttCommunicationException($"The broker refused the connection ({result.ResultCode}).");
            }

            if (!result.IsSessionPresent)
            {
                lock (_subscriptions)
                {
                    foreach (var subscription in _subscriptions)
                    {
                        _toSubscribe[subscription.Key] = subscription.Value;
                    }
                }
            }

            return true;
        }
        catch (Exception e) when (!stop.IsCancellationRequested)
        {
            await Raise(() => ConnectingFailedHandler?.HandleConnectingFailedAsync(new ManagedProcessFailedEventArgs(e)));
            return false;
        }
    }

    /// <summary>
    /// Sends the pending unsubscribe and subscribe requests; an exception is reported through
    /// SynchronizingSubscriptionsFailedHandler. As in MQTTnet 3, the SUBACK codes are not checked.
    /// </summary>
    private async Task SyncSubscriptionsAsync()
    {
        Dictionary<string, MqttQualityOfServiceLevel> subscribe;
        List<string> unsubscribe;
        lock (_subscriptions)
        {
            subscribe = new(_toSubscribe);
            unsubscribe = _toUnsubscribe.ToList();
            _toSubscribe.Clear();
            _toUnsubscribe.Clear();
        }

        try
        {
            if (unsubscribe.Count > 0)
            {
                var builder = new M5.MqttClientUnsubscribeOptionsBuilder();
                unsubscribe.ForEach(topic => builder.WithTopicFilter(topic));
                await _client.UnsubscribeAsync(builder.Build());
            }

            if (subscribe.Count > 0)
            {
                var builder = new M5.MqttClientSubscribeOptionsBuilder();
                foreach (var (topic, qos) in subscribe)
                {
                    builder.WithTopicFilter(topic, (M5.Protocol.MqttQualityOfServiceLevel)qos);
                }

                await _client.SubscribeAsync(builder.Build());
            }
        }
        catch (Exception e)
        {
            await Raise(() => SynchronizingSubscriptionsFailedHandler?.HandleSynchronizingSubscriptionsFailedAsync(new ManagedProcessFailedEventArgs(e)));
        }
    }

    /// <summary>
    /// Sends queued messages while connected. On a connection failure a QoS 1/2 message stays first
    /// in the queue for the next connection; a QoS 0 message, or one failing for another reason, is dropped.
    /// </summary>
    private async Task PublishQueuedAsync(CancellationToken stop)
    {
        while (_client.IsConnected)
        {
            await _queueLock.WaitAsync(stop);
            var message = _queue.FirstOrDefault();
            _queueLock.Release();

            if (message == null)
            {
                return;
            }

            try
            {
                await _client.PublishAsync(message.ApplicationMessage.ToMqtt5(), stop);
            }
            catch (M5.Exceptions.MqttCommunicationException) when (!stop.IsCancellationRequested &&
                message.ApplicationMessage.QualityOfServiceLevel != MqttQualityOfServiceLevel.AtMostOnce)
            {
                return;
            }
            catch (Exception) when (!stop.IsCancellationRequested)
            {
                // dropped
            }

            await RemoveAsync(message, stop);
        }
    }

    private async Task RemoveAsync(ManagedMqttApplicationMessage message, CancellationToken stop)
    {
        await _queueLock.WaitAsync(stop);
        try
        {
            if (_queue.Remove(message))
            {
                await SaveQueueAsync();
            }
        }
        catch (Exception)
        {
            // A storage that fails to save keeps its previous list; the message is gone from the queue.
        }
        finally
        {
            _queueLock.Release();
        }
    }

    /// <summary>
    /// Call while holding _queueLock.
    /// </summary>
    private Task SaveQueueAsync()
    {
        return Options.Storage?.SaveQueuedMessagesAsync(_queue.ToList()) ?? Task.CompletedTask;
    }

    /// <summary>
    /// Runs a caller's handler; an exception in it must not stop the client.
    /// </summary>
    private static async Task Raise(Func<Task?> handler)
    {
        try
        {
            await (handler() ?? Task.CompletedTask);
        }
        catch (Exception)
        {
            // ignored, as MQTTnet 3 only logs it
        }
    }
}
