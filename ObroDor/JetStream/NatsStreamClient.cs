/*
 * Adds JetStream consumer-backed subscriptions on top of NatsClient. Each subscribe method asks
 * JetStreamManager for a temporary or durable consumer that filters a stream by subject and pushes
 * to a per-client deliver subject. It then records that consumer under the filter subject and
 * registers the handler on the deliver subject through the base class. Incoming messages go to
 * every registered delegate whose key matches as a regex, and they are acked when the recorded
 * flag asks for it. Unsubscribe maps the filter subject back to its deliver subject and removes
 * the consumer.
 */
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using PrirerenStd.PublisherSubscriber;
using PrirerenStd.PublisherSubscriber.Interfaces;
using ObroDor.Exceptions;
using NATS.Client;
using NATS.Client.JetStream;

namespace ObroDor.JetStream;

public class NatsStreamClient(
    NatsScope natsScope,
    string clientId,
    TimeSpan? delayBeforeReconnecting = null,
    JetStreamManager? jetStreamManager = null)
    : NatsClient(natsScope, clientId, delayBeforeReconnecting, false), IStreamClient
{
    /// <summary>
    /// Falls back to the shared JetStreamManager.Instance when no manager is injected.
    /// </summary>
    private readonly JetStreamManager _jetStreamManager = jetStreamManager ?? JetStreamManager.Instance;
    
    /// <summary>
    /// Keyed by filter subject, holding the consumer made for it and whether its messages get an
    /// explicit ack; a later subscription on the same subject overwrites the entry.
    /// </summary>
    private readonly ConcurrentDictionary<string, (ConsumerInfo, bool)> _consumerInfoDictionary = new();

    public async Task SubscribeWithPullingPreviousMessage<T>(
        string streamName,
        string subject,
        DateTime lastMessageDateTime,
        PayloadHandler<T> payloadHandler,
        bool isMessageAck,
        bool isTestConsumer) where T : class, new()
    {
        
        var deliverSubject = $"{subject}.{ToSubjectToken(ClientId)}.Consumer";
        
        // Temporary consumer filtered to subject and pushing to deliverSubject, built with
        // lastMessageDateTime as its start time; isTestConsumer is passed through unchanged.
        var consumerInfo = JetStreamManager.FromObjToConsumerInfo(_jetStreamManager.AddTemporaryConsumer(
            new ConsumerParameter(lastMessageDateTime)
            {
                StreamName = streamName,
                DeliverSubject = deliverSubject,
                FilterSubject = subject
            }, isTestConsumer));

        _consumerInfoDictionary[subject] = (consumerInfo, isMessageAck);

        // The handler goes on the deliver subject rather than subject, because that is where the
        // consumer pushes messages.
        await base.Subscribe(deliverSubject, payloadHandler);
    }

    public async Task SubscribeDurably<T>(string streamName, 
        string subject,
        DateTime lastMessageDateTime,
        PayloadHandler<T> payloadHandler,
        bool isMessageAck) where T : class, new()
    {
        // Dots become dashes and '*' becomes "wildCard", so the filter is one literal token with
        // no wildcard; "orders.*" gives "orders-wildCard.<client token>.Consumer".
        var deliverSubject =
            $"{subject.Replace('.', '-').Replace("*", "wildCard")}.{ToSubjectToken(ClientId)}.Consumer";

        // The durable name joins stream, flattened subject and ClientId: stream "orders", subject
        // "orders.*" and ClientId "svc" give "ordersorders-wildCard-svcConsumer".
        var consumerParameter = new ConsumerParameter(lastMessageDateTime)
        {
            Name = $"{streamName}{subject.Replace('.', '-').Replace("*", "wildCard")}-{ClientId}Consumer",
            StreamName = streamName,
            DeliverSubject = deliverSubject,
            FilterSubject = subject,
            ConsumerAckPolicy = isMessageAck ? ConsumerAckPolicy.Explicit : ConsumerAckPolicy.None,

        };
        
        var consumer = _jetStreamManager.AddDurableConsumer(consumerParameter, false, true);

        if(consumer == null)
        {
            throw new StreamNotFoundException(
                $"Impossible to add {consumerParameter.Name} consumer to stream {streamName}. Stream not found");
        }
        
        var consumerInfo = JetStreamManager.FromObjToConsumerInfo(consumer);

        _consumerInfoDictionary[subject] = (consumerInfo, isMessageAck);

        await base.Subscribe(deliverSubject, payloadHandler);
    }
    
    public async Task SubscribeDurably<T>(string streamName, 
        string subject,
        PayloadHandler<T> payloadHandler,
        bool isMessageAck) where T : class, new()
    {
        var deliverSubject =
            $"{subject.Replace('.', '-').Replace("*", "wildCard")}.{ToSubjectToken(ClientId)}.Consumer";

        var consumerInfo = JetStreamManager.FromObjToConsumerInfo(_jetStreamManager.AddDurableConsumer(new ConsumerParameter()
        {
            Name = $"{streamName}{subject.Replace('.', '-').Replace("*", "wildCard")}-{ClientId}Consumer",
            StreamName = streamName,
            DeliverSubject = deliverSubject,
            FilterSubject = subject,
            ConsumerAckPolicy = isMessageAck ? ConsumerAckPolicy.Explicit : ConsumerAckPolicy.None,

        }, false, true));

        _consumerInfoDictionary[subject] = (consumerInfo, isMessageAck);

        await base.Subscribe(deliverSubject, payloadHandler);
    }

    public async Task SubscribeWithFullMessageInformation<TPayload, TFlowMessage>(
        string streamName, 
        string subject, 
        string serviceName, 
        DateTime lastMessageDateTime,
        PayloadHandler<TPayload, TFlowMessage> payloadHandler,
        bool isMessageAck) 
        where TPayload : class, new() 
        where TFlowMessage : class, new()
    {
        var deliverSubject = $"{subject}.{ToSubjectToken(ClientId)}.Consumer";
        // This durable name uses serviceName instead of stream and ClientId and keeps '*':
        // "orders.new" with service "billing" gives "orders-new-billingConsumer".
        var consumer = _jetStreamManager.AddDurableConsumer(new ConsumerParameter(lastMessageDateTime)
        {
            Name = $"{subject.Replace('.', '-')}-{serviceName}Consumer",
            StreamName = streamName,
            DeliverSubject = deliverSubject,
            FilterSubject = subject,
            ConsumerAckPolicy = isMessageAck ? ConsumerAckPolicy.Explicit : ConsumerAckPolicy.None,

        }, false, false);

        if (consumer == null)
        {
            throw new StreamNotFoundException("impossible to AddDurableConsumer, consumerInfo is null");
        }
        
        var consumerInfo = JetStreamManager.FromObjToConsumerInfo(consumer);
        
        // The flag is stored as false whatever isMessageAck is, so MessageReceivedHandler never
        // acks these messages.
        _consumerInfoDictionary[subject] = (consumerInfo, false);
        
        await base.SubscribeWithFullMessageInformation(deliverSubject, payloadHandler);
    }
    
    protected override void MessageReceivedHandler(object sender, MsgHandlerEventArgs e, bool returnFullMessage = false)
    {
        // Messages that did not come through an AsyncSubscription are ignored.
        if(sender is not AsyncSubscription subscription)
        {
            return;
        }

        var natsMessage = new NatsMessage(e);

        // Matching keys are copied while the lock is held, and delegates run after it is released.
        // Each key acts as an unanchored regex, so the key "orders" also matches
        // "orders.x.Consumer".
        var receivedDelegateKeys = new List<string>();

        // Lock access to delegates
        lock (_messageReceivedDelegates)
        {
            // Use LINQ to find keys where the topic matches the regex pattern
            var matchingKeys = _messageReceivedDelegates.Keys
                .Where(key => Regex.IsMatch(subscription.Subject, key));

            // Add matching keys to the received list
            foreach (var matchingKey in matchingKeys)
            {
                receivedDelegateKeys.Add(matchingKey);
            }
        }
        
        // Invoke matching delegate methods with the message
        foreach (var matchingKey in receivedDelegateKeys)
        {
            CallMessageReceivedDelegate(matchingKey, natsMessage, returnFullMessage);

                
            // The ack lookup uses the message's own subject, so an ack happens only when that
            // subject equals a stored filter subject and its flag is true.
            if(_consumerInfoDictionary.TryGetValue(e.Message.Subject, out var consumerInfo) && consumerInfo.Item2)
            {
                e.Message.Ack();
            }
        }

    }

    public override async Task Unsubscribe<T>(string topic, PayloadHandler<T>? handler = null)
    {
        // topic must be the filter subject used when subscribing, whose consumer delivers to the
        // subject the handlers are on; the entry stays in the dictionary after removal.
        _consumerInfoDictionary.TryGetValue(topic, out var consumerInfo);
        // With no entry for topic, consumerInfo is the default tuple, so Item1 is null and topic
        // itself is unsubscribed.
        await base.Unsubscribe(consumerInfo.Item1?.ConsumerConfiguration.DeliverSubject ?? topic, handler);

        _jetStreamManager.RemoveConsumer(consumerInfo.Item1);
    }
}
