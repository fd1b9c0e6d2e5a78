/*
 * Exercises the MQTT client against mosquitto brokers started through Mosquitto.Start. With no
 * arguments, Run walks through one fixed sequence on a single broker: typed, string and raw
 * subscriptions, a refused wildcard, retained delivery to late subscribers, a shared group split
 * between two workers, and logins on the authenticated scope. It then follows liveness and message
 * storage across a broker shutdown and restart. With arguments, RunService parses an execution
 * target and index and runs ReadingService workers, showing which readings reach them between
 * runs. Connected, Until, StopAfter and Stop provide the waits and teardown each step depends on,
 * and Until turns any wait over 15 seconds into a TimeoutException.
 */
using GarteNia;
using GarteNia.Enums;
using GarteNia.Exceptions;
using GarteNia.Model;
using GarteNia.Service;
using PrirerenStd.Models;
using PrirerenStd.PublisherSubscriber;
using PrirerenStd.SystemExt;
using PrirerenStdDatabase.Models;

namespace Examples
{
    /// <summary>
    /// 005: MQTT clients on Debian's mosquitto, started here on the CI ports. Without arguments: typed, string and raw
    /// messages through + and # subscriptions, a retained message, a shared group, an unhandled topic, a refused topic,
    /// logins on the authenticated listener, then liveness through a broker outage with a primary and a secondary
    /// storage. With "-e anonymous|persistent|clean [-i N]": the ReadingService worker run from those arguments.
    /// </summary>
    public static class GarteNiaExample
    {
        /// <summary>
        /// Payload of the typed subscriptions. The JSON string published on sensors/s2 uses the
        /// same property names.
        /// </summary>
        public class Reading
        {
            public string Sensor { get; set; } = string.Empty;

            public double Value { get; set; }
        }

        /// <summary>
        /// A worker keeping the readings of sensors/+/reading.
        /// </summary>
        public class ReadingService : MqttService
        {
            /// <summary>
            /// Passes the scope, execution target and index straight to MqttService.
            /// </summary>
            public ReadingService(MqttScope scope, MqttServiceExecutionTarget execution, int index) : base(scope, execution, index)
            {
            }

            /// <summary>
            /// Filled from the subscription callback, so each add takes a lock on the list itself.
            /// </summary>
            public List<Reading> Received { get; } = new();

            /// <summary>
            /// Counts as connected only when the service's liveness is Active with no message.
            /// StopAfter waits on this before doing any work.
            /// </summary>
            public bool IsConnected => this.CheckLiveness is { State: LivenessState.Active, Message: null };

            /// <summary>
            /// The same value for every ReadingService, so instances differ only by execution
            /// target and index.
            /// </summary>
            protected override string BaseClientId => "reading-service";

            /// <summary>
            /// The + matches exactly one topic level: sensors/s1/reading matches,
            /// sensors/a/b/reading does not.
            /// </summary>
            protected override Task SubscribeAll() => this._mqttClient.Subscribe<Reading>("sensors/+/reading", reading =>
            {
                lock (this.Received)
                    this.Received.Add(reading);
            });
        }

        public static async Task Run(string[] args)
        {
            // Any argument selects the worker mode; the walkthrough runs only with none.
            if (args.Length > 0)
            {
                await RunService(args);
                return;
            }

            // These pairs are the logins the authenticated listener accepts; device-2 is tried
            // later with a different password.
            var broker = Mosquitto.Start(("device-1", "secret-1"), ("device-2", "secret-2"));
            var scope = IstdMqttFactory.Instance.CiScope;
            var reader = new MqttClient(scope, "reader", cleanSession: true);
            // Catches messages that reach reader without a handler, such as alerts/s1 below.
            reader.MessageReceivedNotHandled += message => Console.WriteLine($"  reader, not handled: {message.Topic} '{message.Message}'");
            await reader.Subscribe<Reading>("sensors/+/reading", reading => Console.WriteLine($"  reader, sensors/+/reading: {reading.Sensor} = {reading.Value}"));
            // RawPayload passes the bytes on as published, so the three bytes print as [1,2,3].
            await reader.Subscribe<RawPayload>("raw/#", raw => Console.WriteLine($"  reader, raw/#: bytes [{string.Join(",", raw.Payload)}]"));
            // A null handler subscribes without handling, so matching messages go to
            // MessageReceivedNotHandled.
            await reader.Subscribe<Reading>("alerts/#", null);
            // Subscriptions are registered before connecting; Connected then waits until the
            // client reports IsConnected.
            await Connected(reader);
            var writer = new MqttClient(scope, "writer", cleanSession: true);
            Console.WriteLine("Publishing a typed reading, a JSON string, raw bytes and a text on an unhandled topic:");
            await writer.Publish("sensors/s1/reading", new Reading { Sensor = "s1", Value = 21.5 });
            await writer.Publish("sensors/s2/reading", "{\"Sensor\":\"s2\",\"Value\":19}");
            await writer.Publish("raw/gateway/7", new byte[] { 1, 2, 3 });
            await writer.Publish("alerts/s1", "door open");
            // A fixed pause lets the deliveries print; no count is awaited because these handlers
            // only print.
            await Task.Delay(500);
            try
            {
                // The broker refuses a bare '#' subscription here, as the message below reports.
                // Newlines in the message are replaced so it prints on one line.
                await reader.Subscribe<Reading>("#", null);
            }
            catch (MqttSubscribeException e)
            {
                Console.WriteLine("Subscribing to '#' refused: " + e.Message.Replace('\n', ' '));
            }

            Console.WriteLine("A retained status, then two late subscribers, one asking for retained messages:");
            // QoS 1 with retain set, so the broker keeps this as the topic's last message for
            // clients that subscribe later.
            await writer.Publish("status/gateway", MqttQualityOfService.AtLeastOnce, new Reading { Sensor = "gateway", Value = 1 }, retain: true);
            // Waits until writer's queue is empty, so the retained message has left before the
            // late clients subscribe.
            await Until(() => !writer.HasMessageInQueue);
            var late1 = new MqttClient(scope, "late-1", cleanSession: true);
            // retain: true asks for the retained message on subscribe. late-2 subscribes without
            // it, and what it does not handle is printed by its MessageReceivedNotHandled.
            await late1.Subscribe<Reading>("status/+", MqttQualityOfService.AtLeastOnce, status => Console.WriteLine($"  late-1 (retained asked): {status.Sensor} = {status.Value}"), retain: true);
            var late2 = new MqttClient(scope, "late-2", cleanSession: true);
            await late2.Subscribe<Reading>("status/+", status => Console.WriteLine($"  late-2: {status.Sensor} = {status.Value}"));
            late2.MessageReceivedNotHandled += message => Console.WriteLine($"  late-2 left the retained {message.Topic} aside");
            await Connected(late1, late2);
            await Task.Delay(500);
            await writer.Publish("status/gateway", new Reading { Sensor = "gateway", Value = 2 });
            await Task.Delay(500);

            // Interlocked keeps the counts exact when the two workers' handlers run on different
            // threads.
            int countA = 0, countB = 0;
            var workerA = new MqttClient(scope, "worker-a", cleanSession: true);
            var workerB = new MqttClient(scope, "worker-b", cleanSession: true);
            // Both workers join share group "jobs" on jobs/+, so the broker delivers each of the
            // six messages to one member. The printed split, such as 3 and 3, is the broker's
            // choice.
            await workerA.SubscribeShared<Reading>("jobs", "jobs/+", MqttQualityOfService.AtLeastOnce, _ => Interlocked.Increment(ref countA));
            await workerB.SubscribeShared<Reading>("jobs", "jobs/+", MqttQualityOfService.AtLeastOnce, _ => Interlocked.Increment(ref countB));
            await Connected(workerA, workerB);
            await Task.Delay(300);
            for (int i = 1; i <= 6; i++)
                await writer.Publish($"jobs/{i}", new Reading { Sensor = "job", Value = i });
            // Ends once all six messages have arrived across the two workers, or throws after 15
            // seconds.
            await Until(() => countA + countB == 6);
            Console.WriteLine($"Shared group 'jobs': worker-a got {countA}, worker-b got {countB}");

            var device = new MqttClient(IstdMqttFactory.Instance.CiAuthScope, new MqttCredentials { Client = "device-1", Password = "secret-1" }, true);
            var intruder = new MqttClient(IstdMqttFactory.Instance.CiAuthScope, new MqttCredentials { Client = "device-2", Password = "wrong" }, true);
            await device.Connect();
            await intruder.Connect();
            // Waits for both outcomes: the right password connects, and the wrong one leaves the
            // client InError.
            await Until(() => device.IsConnected && intruder.State == PublisherSubscriberClientState.InError);
            Console.WriteLine($"Authenticated listener: device-1 {device.State}, device-2 with a wrong password {intruder.State} ({intruder.Error})");
            await Stop(reader, writer, late1, late2, workerA, workerB, device, intruder);

            var primary = new MemoryMqttStorage();
            var secondary = new MemoryMqttStorage();
            // keeper gets a primary and a secondary storage while bare gets none, so their states
            // can be compared through the outage.
            var storage = new MqttClientStorage("keeper", primary, secondary);
            var keeper = new MqttClient(scope, "keeper", storage, cleanSession: true);
            var bare = new MqttClient(scope, "bare", cleanSession: true);
            await Connected(keeper, bare);
            Print("Connected", keeper, bare);
            // Stopping the broker cuts every connection.
            broker.Dispose();
            // The stored client ends ConnectionLost and the bare one InError.
            await Until(() => keeper.State == PublisherSubscriberClientState.ConnectionLost && bare.State == PublisherSubscriberClientState.InError);
            Print("Broker stopped", keeper, bare);
            // With the primary unavailable, the two messages published while disconnected go to
            // the secondary, as the printed counts show.
            primary.IsAvailable = false;
            await keeper.Publish("sensors/s9/reading", new Reading { Sensor = "s9", Value = 1 });
            await keeper.Publish("sensors/s9/reading", new Reading { Sensor = "s9", Value = 2 });
            Print($"Primary storage gone, 2 published: secondary holds {secondary.Saved.Count}, primary {primary.Saved.Count}", keeper);
            // With both storages unavailable, Print shows the liveness keeper reports in that
            // case.
            secondary.IsAvailable = false;
            Print("Secondary storage gone too", keeper);
            // Made available again so the new keeper below can restore from it.
            secondary.IsAvailable = true;
            await Stop(keeper, bare);

            // A fresh broker; reader is recreated because the earlier clients were disconnected.
            broker = Mosquitto.Start();
            reader = new MqttClient(scope, "reader", cleanSession: true);
            await reader.Subscribe<Reading>("sensors/+/reading", reading => Console.WriteLine($"  reader: {reading.Sensor} = {reading.Value}"));
            await Connected(reader);
            Console.WriteLine("Broker back; a new keeper client restores the stored messages and sends them:");
            // Same client name and same storage object, so the new keeper finds the saved
            // messages. The wait for the secondary to empty shows they were sent.
            keeper = new MqttClient(scope, "keeper", storage, cleanSession: true);
            await Connected(keeper);
            await Until(() => secondary.Saved.Count == 0);
            await Task.Delay(300);
            Console.WriteLine($"Messages left in the storages: {primary.Saved.Count + secondary.Saved.Count}");
            await Stop(reader, keeper);
            broker.Dispose();
        }

        /// <summary>
        /// The ReadingService run from its arguments: readings published to it while it runs, and while it is away.
        /// </summary>
        private static async Task RunService(string[] args)
        {
            (MqttServiceExecutionTarget execution, int index) target;
            try
            {
                // Parses -e and -i. Bad arguments throw ArgumentException, which ends the run
                // after printing the reason.
                target = MqttService.ReadFromArgs(args);
            }
            catch (ArgumentException e)
            {
                Console.WriteLine("Arguments refused: " + e.Message);
                return;
            }

            using var broker = Mosquitto.Start();
            var scope = IstdMqttFactory.Instance.CiScope;
            var sensor = new MqttClient(scope, "sensor", cleanSession: true);
            // Publishes each value on sensors/s1/reading and returns only after sensor's queue has
            // drained.
            async Task Send(params int[] values)
            {
                foreach (int value in values)
                    await sensor.Publish("sensors/s1/reading", new Reading { Sensor = "s1", Value = value });
                await Until(() => !sensor.HasMessageInQueue);
            }

            if (target.execution == MqttServiceExecutionTarget.Clean)
            {
                // Leaves readings pending in the persistent session the clean run takes over.
                var previous = new ReadingService(scope, MqttServiceExecutionTarget.Persistent, target.index);
                // The persistent worker connects and is stopped at once, with no work.
                await StopAfter(previous, () => Task.CompletedTask);
                await Send(1, 2, 3);
                var clean = new ReadingService(scope, target.execution, target.index);
                // The clean worker stops by itself; WaitAsync throws TimeoutException if that
                // takes over 30 seconds.
                await clean.Run().WaitAsync(TimeSpan.FromSeconds(30));
                Console.WriteLine($"{clean.ClientId} (clean) got {clean.Received.Count} pending readings and stopped itself");
                await Send(4);
                // A persistent run after the clean one; its count shows whether reading 4,
                // published while away, arrives.
                var after = new ReadingService(scope, MqttServiceExecutionTarget.Persistent, target.index);
                await StopAfter(after, () => Task.Delay(1000));
                Console.WriteLine($"Published while away after the clean run, then delivered: {after.Received.Count} (session gone)");
            }
            else
            {
                var service = new ReadingService(scope, target.execution, target.index);
                // Readings 1 and 2 are sent while the service is connected.
                await StopAfter(service, () => Send(1, 2));
                Console.WriteLine($"{service.ClientId} ({target.execution}) got {service.Received.Count} readings while running");
                // Readings 3, 4 and 5 are published while no worker runs; the next run's count
                // shows how many reach it.
                await Send(3, 4, 5);
                var again = new ReadingService(scope, target.execution, target.index);
                await StopAfter(again, () => Task.Delay(1000));
                Console.WriteLine($"{again.ClientId} ({target.execution}) got {again.Received.Count} of the readings published between the two runs");
            }

            await sensor.Disconnect();
        }

        /// <summary>
        /// Runs the worker until it is connected and has done the work, then stops it from outside.
        /// </summary>
        private static async Task StopAfter(ReadingService service, Func<Task> work)
        {
            // Run is started here but awaited only after RequestStop, because it completes when
            // the worker stops.
            Task run = service.Run();
            await Until(() => service.IsConnected);
            // The pauses around the work give subscriptions and deliveries time to settle beyond
            // the liveness check.
            await Task.Delay(300);
            await work();
            await Task.Delay(300);
            service.RequestStop();
            await run;
        }

        private static async Task Connected(params MqttClient[] clients)
        {
            foreach (var client in clients)
                await client.Connect();
            // Connects are issued one after another, then every client is waited on together.
            await Until(() => clients.All(client => client.IsConnected));
        }

        private static async Task Stop(params MqttClient[] clients)
        {
            foreach (var client in clients)
                await client.Disconnect();
        }

        private static void Print(string step, params MqttClient[] clients)
        {
            Console.WriteLine(step + ": " + string.Join(", ", clients.Select(client =>
            {
                // Prints the client's own State beside the state and message its liveness check
                // returns.
                var liveness = client.CheckLiveness();
                return $"{client.ClientId} {client.State} -> {liveness.State} {liveness.Message}";
            })));
        }

        private static async Task Until(Func<bool> condition)
        {
            // 15 seconds is the limit for every wait in this example.
            if (!await TaskExt.WaitUntil(condition, TimeSpan.FromSeconds(15)))
                throw new TimeoutException("MQTT example step timed out");
        }
    }
}
