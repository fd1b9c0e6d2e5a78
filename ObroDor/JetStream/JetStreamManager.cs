using System;
using NATS.Client;
using NATS.Client.JetStream;
using ObroDor.Configurations;
using ObroDor.Exceptions;
using PrirerenStd.Configuration;

namespace ObroDor.JetStream;

/// <summary>
/// Creates and removes JetStream push consumers. Instance connects with the options of
/// ExternalNatsConfiguration; another server gets its own manager.
/// </summary>
public class JetStreamManager : IDisposable
{
    private const int StreamNotFound = 10059;
    private const int ConsumerNotFound = 10014;

    /// <summary>
    /// A test consumer is deleted by the server after this long without a subscriber, so test runs
    /// leave none behind.
    /// </summary>
    public static readonly TimeSpan TestConsumerInactiveThreshold = TimeSpan.FromMinutes(1);

    private static readonly Lazy<JetStreamManager> _instance =
        new(() => new JetStreamManager(ConfigurationProvider.Instance.GetConfiguration<ExternalNatsConfiguration>().Options));

    public static JetStreamManager Instance => _instance.Value;

    private readonly IConnection _connection;
    private readonly IJetStreamManagement _management;

    public JetStreamManager(Options options)
    {
        try
        {
            _connection = new ConnectionFactory().CreateConnection(options);
            _management = _connection.CreateJetStreamManagementContext();
        }
        catch (Exception e)
        {
            throw new NatsException($"JetStreamManager: unable to connect to {options.Url}", e);
        }
    }

    /// <summary>
    /// Creates an ephemeral consumer, which the server drops once nobody subscribes to it. Returns
    /// its ConsumerInfo, or null when the stream does not exist.
    /// </summary>
    public object? AddTemporaryConsumer(ConsumerParameter parameter, bool isTestConsumer)
    {
        return AddConsumer(parameter, isTestConsumer, false);
    }

    /// <summary>
    /// Creates the durable consumer parameter.Name, or returns it when it exists: unchanged when
    /// shared by other clients (replaceIfChanged false), else updated, or created again when its
    /// start cannot be updated. Returns its ConsumerInfo, or null when the stream does not exist.
    /// </summary>
    public object? AddDurableConsumer(ConsumerParameter parameter, bool isTestConsumer, bool replaceIfChanged)
    {
        return AddConsumer(parameter, isTestConsumer, true, replaceIfChanged);
    }

    private ConsumerInfo? AddConsumer(ConsumerParameter parameter, bool isTestConsumer, bool durable,
        bool replaceIfChanged = false)
    {
        var builder = ConsumerConfiguration.Builder()
            .WithDeliverSubject(parameter.DeliverSubject)
            .WithFilterSubject(parameter.FilterSubject)
            .WithAckPolicy(parameter.ConsumerAckPolicy == ConsumerAckPolicy.Explicit ? AckPolicy.Explicit : AckPolicy.None)
            .WithDeliverPolicy(parameter.StartTime == null ? DeliverPolicy.All : DeliverPolicy.ByStartTime);
        if (parameter.StartTime is { } startTime) builder.WithStartTime(startTime.ToUniversalTime());
        if (durable) builder.WithDurable(parameter.Name);
        if (isTestConsumer) builder.WithInactiveThreshold((long)TestConsumerInactiveThreshold.TotalMilliseconds);
        var configuration = builder.Build();
        try
        {
            var existing = durable ? Find(parameter.StreamName, parameter.Name!) : null;
            if (existing != null && !replaceIfChanged) return existing;
            try
            {
                return _management.AddOrUpdateConsumer(parameter.StreamName, configuration);
            }
            catch (NATSJetStreamException) when (existing != null)
            {
                _management.DeleteConsumer(parameter.StreamName, parameter.Name);
                return _management.AddOrUpdateConsumer(parameter.StreamName, configuration);
            }
        }
        catch (NATSJetStreamException e) when (e.ApiErrorCode == StreamNotFound)
        {
            return null;
        }
        catch (NATSJetStreamException e)
        {
            throw new NatsException($"Impossible to add consumer {parameter.Name} to stream {parameter.StreamName}: {e.Message}", e);
        }
    }

    private ConsumerInfo? Find(string streamName, string name)
    {
        try
        {
            return _management.GetConsumerInfo(streamName, name);
        }
        catch (NATSJetStreamException e) when (e.ApiErrorCode == ConsumerNotFound)
        {
            return null;
        }
    }

    /// <summary>
    /// Throws StreamNotFoundException for null, the result of adding a consumer to a missing stream.
    /// </summary>
    public static ConsumerInfo FromObjToConsumerInfo(object? obj)
    {
        return obj as ConsumerInfo ?? throw new StreamNotFoundException("No consumer: stream not found");
    }

    /// <summary>
    /// Deletes the consumer; null or an already deleted consumer is ignored.
    /// </summary>
    public void RemoveConsumer(ConsumerInfo? consumerInfo)
    {
        if (consumerInfo == null) return;
        try
        {
            _management.DeleteConsumer(consumerInfo.Stream, consumerInfo.Name);
        }
        catch (NATSJetStreamException e) when (e.ApiErrorCode is ConsumerNotFound or StreamNotFound)
        {
        }
    }

    public void Dispose()
    {
        _connection.Close();
        _connection.Dispose();
    }
}
