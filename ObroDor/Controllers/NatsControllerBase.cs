/*
 * A controller base that answers and consumes NATS messages through a fixed pool of repliers, all
 * sharing one scope, group name and reconnect delay. The constructor creates and connects the
 * pool. A subclass's Run registers handlers, which StartReplying and Subscribe apply to every
 * replier, and Loop holds the thread until Stop clears the flag and disposes the repliers.
 */
using PrirerenStd;
using PrirerenStd.PublisherSubscriber;
using PrirerenStd.PublisherSubscriber.Interfaces;

namespace ObroDor.Controllers;

using ObroDor.RequestReply;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

public abstract class NatsControllerBase
{
    protected readonly int _replierCount;
    public NatsScope NatsScope;
    public string ClientId;
    public TimeSpan DelayBeforeReconnecting;
    public string GroupName;
    protected bool _isRunning = true;

    protected List<NatsReplier> _repliers = [];

    public NatsControllerBase(NatsScope natsScope, string clientId, string groupName,
        TimeSpan delayBeforeReconnecting, int replierCount = 3)
    {
        NatsScope = natsScope;
        ClientId = clientId;
        DelayBeforeReconnecting = delayBeforeReconnecting;
        GroupName = groupName;
        _replierCount = replierCount;
        // This runs before any subclass constructor body, so repliers exist and connect before
        // subclass fields are set, and a count of zero leaves the pool empty, so StartReplying and
        // Subscribe do nothing.
        CreateRepliers();
    }

    private void CreateRepliers()
    {
        for (var i = 0; i < _replierCount; i++)
        {
            // Ids are numbered per replier, so client id svc with three repliers gives svc-0,
            // svc-1 and svc-2.
            var replier = new NatsReplier(NatsScope, $"{ClientId}-{i}", GroupName, DelayBeforeReconnecting);
            _repliers.Add(replier);
            replier.TryConnect();
        }
    }

    /// <summary>
    /// Blocks the calling thread until Stop clears _isRunning, even a Stop made before the loop
    /// started; it can take up to one second to notice.
    /// </summary>
    public virtual void Loop()
    {
        while (_isRunning)
        {
            Thread.Sleep(1000);
        }
    }

    public virtual void Stop()
    {
        _isRunning = false;
        foreach (var replier in _repliers)
            replier.Dispose();
    }

    public void StartReplying<TIn, TOut>(string topic, ReplyHandler<TIn, TOut> replyHandler)
        where TIn : BaseRequest
    {
        foreach (var replier in _repliers)
            replier.StartReplying(topic, replyHandler);
    }

    public async Task Subscribe<T>(string topic, PayloadHandler<T>? handler = null) where T : class, new()
    {
        foreach (var replier in _repliers)
            await replier.SubscribeQueueGroup(GroupName, topic, handler);
    }

    public abstract void Run();
}
