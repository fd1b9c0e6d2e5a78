/*
 * Runs the MQTT client and service layer against a real mosquitto broker that each test starts and
 * disposes. It covers typed, string, raw and batched publishing, wildcard and shared
 * subscriptions, retained messages, topic checks, liveness with offline storage, merging of stored
 * queues, service argument parsing, execution targets and credentials. The helpers set the order
 * most tests follow: subscriptions are registered before Connected connects the clients, Until
 * bounds every wait at 15 seconds, and Stop disconnects clients at the end. Send and RunWhile
 * publish readings and run a service between connection and a stop requested from outside.
 */
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Text.RegularExpressions;
using Examples;
using GarteNia;
using GarteNia.Enums;
using GarteNia.Exceptions;
using GarteNia.Model;
using GarteNia.Service;
using MQTTnet;
using MQTTnet.Extensions.ManagedClient;
using PrirerenStd.Models;
using PrirerenStd.PublisherSubscriber;
using PrirerenStd.SystemExt;
using PrirerenStdDatabase.Models;
using Xunit;

namespace BackEnd.Tests.GarteNia
{
    /// <summary>
    /// The JSON payload used by most tests; a JSON string published on a matching topic is
    /// deserialized into it too.
    /// </summary>
    public class Reading
    {
        public string Sensor { get; set; } = string.Empty;

        public int Value { get; set; }
    }

    /// <summary>
    /// The smallest service used by the execution-target tests: it subscribes to every sensor
    /// reading topic and queues the values in the order they arrive.
    /// </summary>
    public class ReadingService : MqttService
    {
        public ReadingService(MqttServiceExecutionTarget execution, int index) : base(IstdMqttFactory.Instance.CiScope, execution, index)
        {
        }

        public ConcurrentQueue<int> Received { get; } = new();

        /// <summary>
        /// True only when liveness is Active with no message; RunWhile waits on this before doing
        /// its work.
        /// </summary>
        public bool IsConnected => this.CheckLiveness is { State: LivenessState.Active, Message: null };

        /// <summary>
        /// The tests expect ClientId to be built from this base: "reading-service-3" for persistent
        /// index 3, and "reading-service-1" followed by four digits when anonymous.
        /// </summary>
        protected override string BaseClientId => "reading-service";

        protected override Task SubscribeAll() => this._mqttClient.Subscribe<Reading>("sensors/+/reading", reading => this.Received.Enqueue(reading.Value));
    }

    /// <summary>
    /// Each test starts Debian's mosquitto on the CI ports and stops it at the end.
    /// </summary>
    public class GarteNiaTests
    {
        private static readonly MqttScope Scope = IstdMqttFactory.Instance.CiScope;

        [Fact]
        public async Task TypedStringAndRawMessagesReachWildcardSubscriptions()
        {
            // A new broker for each test, disposed when the test ends, so retained messages and
            // sessions do not leak between tests.
            using var broker = Mosquitto.Start();
            var got = new ConcurrentQueue<string>();
            var reader = new MqttClient(Scope, "reader", cleanSession: true);
            // Messages that reach no handler come here; "alerts/#" is subscribed with a null
            // handler, so "alerts/s1" is recorded as unhandled.
            reader.MessageReceivedNotHandled += message => got.Enqueue($"unhandled {message.Topic} {message.Message}");
            await reader.Subscribe<Reading>("sensors/+/reading", reading => got.Enqueue($"{reading.Sensor}={reading.Value}"));
            await reader.Subscribe<RawPayload>("raw/#", raw => got.Enqueue("raw " + string.Join(",", raw.Payload)));
            await reader.Subscribe<Reading>("alerts/#", null);
            await Connected(reader);
            var writer = new MqttClient(Scope, "writer", cleanSession: true);
            await writer.Publish("sensors/s1/reading", new Reading { Sensor = "s1", Value = 21 });
            await writer.Publish("sensors/s2/reading", "{\"Sensor\":\"s2\",\"Value\":19}");
            // "+" matches exactly one level, so "s3/x" in the middle means this message reaches no
            // subscription and is not one of the four expected.
            await writer.Publish("sensors/s3/x/reading", new Reading { Sensor = "s3" });
            await writer.Publish("raw/gateway/7", new byte[] { 1, 2, 3 });
            await writer.Publish("alerts/s1", "door open");
            await Until(() => got.Count == 4);
            // The pause after the count reaches four lets any extra delivery arrive, so the exact
            // comparison would catch it.
            await Task.Delay(300);
            Assert.Equal(new[] { "s1=21", "s2=19", "raw 1,2,3", "unhandled alerts/s1 door open" }, got);

            var batch = new MqttClient(Scope, "batch", cleanSession: true);
            // A list published to one topic arrives as one Reading per element, giving s4=1 and
            // s4=2; the client is expected not to stay started afterward.
            await batch.Publish("sensors/s4/reading", MqttQualityOfService.AtLeastOnce, new List<Reading> { new() { Sensor = "s4", Value = 1 }, new() { Sensor = "s4", Value = 2 } });
            Assert.False(batch.IsStarted);
            await Until(() => got.Count == 6);
            Assert.Equal(new[] { "s4=1", "s4=2" }, got.Skip(4));
            await Stop(reader, writer);
        }

        [Fact]
        public async Task RetainedMessageReachesOnlySubscriptionsAskingForIt()
        {
            using var broker = Mosquitto.Start();
            var writer = new MqttClient(Scope, "writer", cleanSession: true);
            await writer.Publish("status/gw", MqttQualityOfService.AtLeastOnce, new Reading { Value = 1 }, retain: true);
            // Waiting until the writer's queue is empty makes sure the broker holds the retained
            // message before the subscribers connect.
            await Until(() => !writer.HasMessageInQueue);
            var asked = new ConcurrentQueue<int>();
            var live = new ConcurrentQueue<int>();
            var unhandled = new ConcurrentQueue<string>();
            var retained = new MqttClient(Scope, "retained", cleanSession: true);
            // Only this subscription asks for retained messages; the plain one receives the
            // retained copy through MessageReceivedNotHandled instead of its handler, so the first
            // wait expects one of each.
            await retained.Subscribe<Reading>("status/+", MqttQualityOfService.AtLeastOnce, reading => asked.Enqueue(reading.Value), retain: true);
            var plain = new MqttClient(Scope, "plain", cleanSession: true);
            await plain.Subscribe<Reading>("status/+", reading => live.Enqueue(reading.Value));
            plain.MessageReceivedNotHandled += message => unhandled.Enqueue(message.Topic);
            await Connected(retained, plain);
            await Until(() => asked.Count == 1 && unhandled.Count == 1);
            await writer.Publish("status/gw", new Reading { Value = 2 });
            await Until(() => asked.Count == 2 && live.Count == 1);
            Assert.Equal(new[] { 1, 2 }, asked);
            Assert.Equal(new[] { 2 }, live);
            await Stop(writer, retained, plain);
        }

        [Fact]
        public async Task SharedGroupSplitsMessagesBetweenClients()
        {
            using var broker = Mosquitto.Start();
            var a = new ConcurrentQueue<int>();
            var b = new ConcurrentQueue<int>();
            var workerA = new MqttClient(Scope, "worker-a", cleanSession: true);
            var workerB = new MqttClient(Scope, "worker-b", cleanSession: true);
            // Both workers join the shared group "jobs", so the broker splits the six jobs between
            // them: each gets some, and together they hold 1 to 6 with no duplicates.
            await workerA.SubscribeShared<Reading>("jobs", "jobs/+", MqttQualityOfService.AtLeastOnce, reading => a.Enqueue(reading.Value));
            await workerB.SubscribeShared<Reading>("jobs", "jobs/+", MqttQualityOfService.AtLeastOnce, reading => b.Enqueue(reading.Value));
            await Connected(workerA, workerB);
            // Gives the broker time to register both shared subscriptions before any job is
            // published.
            await Task.Delay(300);
            var writer = new MqttClient(Scope, "writer", cleanSession: true);
            for (int i = 1; i <= 6; i++)
                await writer.Publish($"jobs/{i}", new Reading { Value = i });
            await Until(() => a.Count + b.Count == 6);
            Assert.NotEmpty(a);
            Assert.NotEmpty(b);
            Assert.Equal(Enumerable.Range(1, 6), a.Concat(b).Order());
            await Stop(workerA, workerB, writer);
        }

        [Theory]
        [InlineData("#")]
        [InlineData("a/#/b")]
        public async Task InvalidTopicIsRefusedBeforeTheBroker(string topic)
        {
            var client = new MqttClient(Scope, "nobody", cleanSession: true);
            // The client refuses these filters itself, throwing before it starts, so no broker is
            // needed.
            await Assert.ThrowsAsync<MqttSubscribeException>(() => client.Subscribe<Reading>(topic, null));
            Assert.False(client.IsStarted);
        }

        [Theory]
        [InlineData("a/+/+/b", "a/x/y/b", true)]
        [InlineData("a/+", "a/b/c", false)]
        [InlineData("a/#", "a/b/c", true)]
        [InlineData("a/#", "a", false)]
        [InlineData("a.b/+", "axb/c", false)]
        [InlineData("+/reading", "s1/reading", true)]
        public void TopicFiltersMatchAsMqttWildcards(string filter, string topic, bool matches)
        {
            // Cases: "+" matches one level only, "a/#" needs at least one level after "a", and "."
            // is matched literally rather than as any character.
            Assert.Equal(matches, Regex.IsMatch(topic, new MqttClient(Scope, "nobody").GetRegexFromTopic(filter)));
        }

        [Fact]
        public async Task LivenessFollowsTheBrokerAndTheStorages()
        {
            // Not in a using statement because the broker is disposed mid-test to simulate an
            // outage.
            var broker = Mosquitto.Start();
            var primary = new MemoryMqttStorage();
            var secondary = new MemoryMqttStorage();
            // Keeper queues through a primary and a secondary storage, while bare has no storage,
            // which the liveness checks below compare.
            var storage = new MqttClientStorage("keeper", primary, secondary);
            var keeper = new MqttClient(Scope, "keeper", storage, cleanSession: true);
            var bare = new MqttClient(Scope, "bare", cleanSession: true);
            await Connected(keeper, bare);
            Assert.Equal((LivenessState.Active, null), Liveness(keeper));

            broker.Dispose();
            // With the broker gone, keeper, which has storage, reports ConnectionLost, while bare
            // goes InError.
            await Until(() => keeper.State == PublisherSubscriberClientState.ConnectionLost && bare.State == PublisherSubscriberClientState.InError);
            Assert.Equal((LivenessState.Warning, "Primary"), Liveness(keeper));
            Assert.Equal((LivenessState.Inactive, "NoStorage"), Liveness(bare));
            primary.IsAvailable = false;
            // With primary unavailable liveness names Secondary, and the two readings published
            // offline are saved there, leaving primary empty.
            Assert.Equal((LivenessState.Warning, "Secondary"), Liveness(keeper));
            await keeper.Publish("sensors/s9/reading", new Reading { Value = 1 });
            await keeper.Publish("sensors/s9/reading", new Reading { Value = 2 });
            Assert.Equal((0, 2), (primary.Saved.Count, secondary.Saved.Count));
            secondary.IsAvailable = false;
            // With both storages unavailable liveness becomes Inactive; secondary is made
            // available again so the two queued readings survive for the restart.
            Assert.Equal((LivenessState.Inactive, "NoAvailableStorage"), Liveness(keeper));
            secondary.IsAvailable = true;
            Assert.Equal(PublisherSubscriberClientState.ConnectionLost, keeper.State);
            await Stop(keeper, bare);

            using var restarted = Mosquitto.Start();
            var got = new ConcurrentQueue<int>();
            var reader = new MqttClient(Scope, "reader", cleanSession: true);
            await reader.Subscribe<Reading>("sensors/+/reading", reading => got.Enqueue(reading.Value));
            await Connected(reader);
            // A new client with the same id and the same storage sends the queued readings once
            // connected, which empties secondary.
            var next = new MqttClient(Scope, "keeper", storage, cleanSession: true);
            await Connected(next);
            await Until(() => got.Count == 2 && secondary.Saved.Count == 0);
            Assert.Equal(new[] { 1, 2 }, got);
            await Stop(reader, next);
        }

        [Fact]
        public async Task StorageMergesSecondaryIntoPrimaryById()
        {
            // Builds a queued message whose id is chosen, so two storages can hold the same id.
            ManagedMqttApplicationMessage Message(string topic, Guid id) => new() { Id = id, ApplicationMessage = new MqttApplicationMessage { Topic = topic } };
            var shared = Guid.NewGuid();
            var primary = new MemoryMqttStorage();
            var secondary = new MemoryMqttStorage();
            await primary.SaveQueuedMessagesAsync(new[] { Message("p1", Guid.NewGuid()), Message("p2", shared) });
            await secondary.SaveQueuedMessagesAsync(new[] { Message("s2", shared), Message("s3", Guid.NewGuid()) });
            var storage = new MqttClientStorage("c", primary, secondary);
            // Loading keeps primary's messages first and adds a secondary message only when its id
            // is new: "s2" shares its id with "p2" and is dropped, giving p1, p2, s3.
            Assert.Equal(new[] { "p1", "p2", "s3" }, (await storage.LoadQueuedMessagesAsync()).Select(m => m.ApplicationMessage.Topic));
            primary.IsAvailable = false;
            // With primary unavailable only secondary's messages are returned, "s2" included.
            Assert.Equal(new[] { "s2", "s3" }, (await storage.LoadQueuedMessagesAsync()).Select(m => m.ApplicationMessage.Topic));
        }

        [Theory]
        [InlineData("-e anonymous", MqttServiceExecutionTarget.Anonymous, 0)]
        [InlineData("-e persistent -i 3", MqttServiceExecutionTarget.Persistent, 3)]
        [InlineData("--exec=clean --index=0", MqttServiceExecutionTarget.Clean, 0)]
        public void ServiceArgumentsAreRead(string args, MqttServiceExecutionTarget execution, int index)
        {
            // Short and long options are both read; when no index is given, as in the anonymous
            // case, it comes back as 0.
            Assert.Equal((execution, index), MqttService.ReadFromArgs(args.Split(' ')));
        }

        [Theory]
        [InlineData("-e persistent", typeof(ArgumentOutOfRangeException))]
        [InlineData("-e clean -i -1", typeof(ArgumentOutOfRangeException))]
        [InlineData("-e forever", typeof(InvalidEnumArgumentException))]
        public void WrongServiceArgumentsAreRefused(string args, Type exception)
        {
            // Persistent without an index and a negative index are out of range, and an unknown
            // target name is refused as an invalid enum value.
            Assert.IsType(exception, Record.Exception(() => MqttService.ReadFromArgs(args.Split(' '))));
        }

        [Fact]
        public async Task AnonymousServiceGetsMessagesUnderARandomId()
        {
            using var broker = Mosquitto.Start();
            var service = new ReadingService(MqttServiceExecutionTarget.Anonymous, 0);
            await RunWhile(service, () => Send(1, 2));
            Assert.Matches("^reading-service-1[0-9]{4}$", service.ClientId);
            Assert.Equal(new[] { 1, 2 }, service.Received);
        }

        [Fact]
        public async Task PersistentServiceGetsMessagesPublishedWhileAway()
        {
            using var broker = Mosquitto.Start();
            var service = new ReadingService(MqttServiceExecutionTarget.Persistent, 3);
            // The first persistent run gets 1; readings 2 and 3 are sent while no service runs,
            // and a second service with the same index, hence the same client id, receives them.
            await RunWhile(service, () => Send(1));
            await Send(2, 3);
            var again = new ReadingService(MqttServiceExecutionTarget.Persistent, 3);
            await RunWhile(again, () => Until(() => again.Received.Count == 2));
            Assert.Equal("reading-service-3", again.ClientId);
            Assert.Equal(new[] { 1 }, service.Received);
            Assert.Equal(new[] { 2, 3 }, again.Received);
        }

        [Fact]
        public async Task CleanServiceDrainsPendingMessagesAndStopsItself()
        {
            using var broker = Mosquitto.Start();
            // A persistent run with index 4 leaves a session behind; readings 1 to 3 are then sent
            // while it is away.
            await RunWhile(new ReadingService(MqttServiceExecutionTarget.Persistent, 4), () => Task.CompletedTask);
            await Send(1, 2, 3);
            var clean = new ReadingService(MqttServiceExecutionTarget.Clean, 4);
            // The clean target drains the pending readings and its Run ends by itself, bounded at
            // 30 seconds instead of being stopped from outside.
            await clean.Run().WaitAsync(TimeSpan.FromSeconds(30));
            Assert.Equal(new[] { 1, 2, 3 }, clean.Received);
            await Send(4);
            var after = new ReadingService(MqttServiceExecutionTarget.Persistent, 4);
            // A persistent service with index 4 afterward receives nothing, not even reading 4
            // sent after the clean run.
            await RunWhile(after, () => Task.Delay(1000));
            Assert.Empty(after.Received);
        }

        [Fact]
        public async Task CredentialsAreCheckedOnTheAuthenticatedListener()
        {
            // The broker is started with one client and password pair; the auth scope connects to
            // the listener that checks them.
            using var broker = Mosquitto.Start(("device-1", "secret-1"));
            var scope = IstdMqttFactory.Instance.CiAuthScope;
            var device = new MqttClient(scope, new MqttCredentials { Client = "device-1", Password = "secret-1" }, true);
            var wrong = new MqttClient(scope, new MqttCredentials { Client = "device-1", Password = "wrong" }, true);
            await device.Connect();
            await wrong.Connect();
            // The right password connects and the wrong one ends InError; the pause then checks
            // the good connection holds.
            await Until(() => device.IsConnected && wrong.State == PublisherSubscriberClientState.InError);
            await Task.Delay(300);
            Assert.True(device.IsConnected);
            device.Dispose();
            Assert.False(device.IsConnected);
            await Stop(wrong);
        }

        /// <summary>
        /// Returns state and message as one tuple so a test can compare both in one assertion.
        /// </summary>
        private static (LivenessState, string?) Liveness(MqttClient client)
        {
            var result = client.CheckLiveness();
            return (result.State, result.Message);
        }

        private static async Task Send(params int[] values)
        {
            // A fresh client per call sends every value to one topic and disconnects only after
            // its queue is empty, so no reading is lost when it stops.
            var sensor = new MqttClient(Scope, "sensor", cleanSession: true);
            foreach (int value in values)
                await sensor.Publish("sensors/s1/reading", new Reading { Sensor = "s1", Value = value });
            await Until(() => !sensor.HasMessageInQueue);
            await sensor.Disconnect();
        }

        /// <summary>
        /// Runs the worker until it is connected and has done the work, then stops it from outside.
        /// </summary>
        private static async Task RunWhile(ReadingService service, Func<Task> work)
        {
            // The pauses before and after the work give subscriptions time to settle and
            // deliveries time to arrive; the stop is requested from outside and the run must end
            // within 15 seconds.
            Task run = service.Run();
            await Until(() => service.IsConnected);
            await Task.Delay(300);
            await work();
            await Task.Delay(300);
            service.RequestStop();
            await run.WaitAsync(TimeSpan.FromSeconds(15));
        }

        private static async Task Connected(params MqttClient[] clients)
        {
            foreach (var client in clients)
                await client.Connect();
            // Clients are connected in order, then the wait lasts until every one reports both
            // IsConnected and the Connected state.
            await Until(() => clients.All(client => client.IsConnected && client.State == PublisherSubscriberClientState.Connected));
        }

        private static async Task Stop(params MqttClient[] clients)
        {
            foreach (var client in clients)
                await client.Disconnect();
        }

        private static async Task Until(Func<bool> condition)
        {
            // Polls the condition for up to 15 seconds and fails with "timed out" otherwise.
            Assert.True(await TaskExt.WaitUntil(condition, TimeSpan.FromSeconds(15)), "timed out");
        }
    }
}
