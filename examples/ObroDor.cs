/*
 * Runs NATS jobs, each against its own nats-server started and stopped inside the job:
 * request-reply through a queue group, core publish-subscribe with wildcards, JetStream durable
 * and temporary consumers, JWT users issued by an authentication manager, and user-password login.
 * Run picks jobs by name from the arguments, or takes all of them, awaiting each before the next,
 * so each server is disposed before the next starts. The jobs use scopes from IstdNatsFactory, and
 * Jwt sets credentials on the JwtScope object itself. Results are printed, with refusals caught
 * and shown as messages.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using NATS.Client;
using NATS.Client.JetStream;
using ObroDor;
using ObroDor.Configurations;
using ObroDor.Controllers;
using ObroDor.Exceptions;
using ObroDor.JetStream;
using ObroDor.Models;
using ObroDor.RequestReply;

namespace Examples
{
    /// <summary>
    /// 008: each job against a nats-server it starts on loopback (package nats-server).
    /// Argument: repliers, pubsub, jetstream, jwt or userpass; none runs them all.
    /// </summary>
    public static class ObroDorExample
    {
        public class Order
        {
            public string Id { get; set; } = "";
        }

        public class EchoRequest : BaseRequest
        {
            public int Number { get; set; }
        }

        public class EchoReply
        {
            public int Twice { get; set; }
        }

        /// <summary>
        /// Three repliers in one queue group answering "svc.echo", counting the requests each one gets.
        /// </summary>
        public class EchoController(NatsScope scope) : NatsControllerBase(scope, "svc", "svc-group", TimeSpan.FromSeconds(1))
        {
            /// <summary>
            /// Keyed by replier client id; a concurrent dictionary keeps counts correct if handlers
            /// run at the same time.
            /// </summary>
            public readonly ConcurrentDictionary<string, int> Answered = new();

            public override void Run()
            {
                // Handlers are attached before StartReplying, so no request reaches a replier
                // uncounted.
                foreach (var replier in _repliers)
                    replier.MessageReceived += _ => Answered.AddOrUpdate(replier.ClientId, 1, (_, n) => n + 1);
                StartReplying<EchoRequest, EchoReply>("svc.echo", request => new EchoReply { Twice = request.Number * 2 });
            }
        }

        public static async Task Run(string[] args)
        {
            // A name not in this dictionary throws KeyNotFoundException at the lookup below.
            var jobs = new Dictionary<string, Func<Task>>
            {
                ["repliers"] = Repliers, ["pubsub"] = PubSub, ["jetstream"] = JetStream, ["jwt"] = Jwt, ["userpass"] = UserPassword,
            };
            foreach (var job in args.Length > 0 ? args : jobs.Keys.ToArray())
            {
                Console.WriteLine($"== {job}");
                await jobs[job]();
            }
        }

        private static async Task Repliers()
        {
            var scope = IstdNatsFactory.Instance.CiScope;
            using var server = new NatsServer("core.conf", scope);
            var controller = new EchoController(scope);
            controller.Run();
            // Loop runs on the thread pool until Stop; awaiting it after Stop measures how long it
            // takes to end.
            var loop = Task.Run(controller.Loop);
            using var client = new NatsClient(scope, "requester");
            var twice = new List<int>();
            for (var i = 1; i <= 20; i++)
                twice.Add((await client.Request<EchoReply>("svc.echo", new EchoRequest { Number = i })).Twice);
            Console.WriteLine("Replies: " + string.Join(' ', twice));
            Console.WriteLine("Answered by: " + string.Join(", ", controller.Answered.OrderBy(a => a.Key).Select(a => $"{a.Key}={a.Value}")));
            var watch = Stopwatch.StartNew();
            controller.Stop();
            await loop;
            Console.WriteLine($"Loop ended {watch.ElapsedMilliseconds} ms after Stop");
        }

        private static async Task PubSub()
        {
            var scope = IstdNatsFactory.Instance.CiScope;
            using var server = new NatsServer("core.conf", scope);
            using var subscriber = new NatsClient(scope, "subscriber");
            using var publisher = new NatsClient(scope, "publisher");
            var received = new BlockingCollection<string>();
            // In NATS subjects * matches one token and > one or more trailing tokens, so
            // shop.paris.orders reaches the first subscription, stock.a.b the second, and
            // shop.paris.lyon.orders neither.
            await subscriber.Subscribe<Order>("shop.*.orders", order => received.Add("shop.*.orders got " + order.Id));
            await subscriber.Subscribe<Order>("stock.>", order => received.Add("stock.> got " + order.Id));
            // Delivery is asynchronous, so the drain below stops only after one second passes with
            // nothing new.
            foreach (var subject in new[] { "shop.paris.orders", "shop.paris.lyon.orders", "stock.a.b" })
                await publisher.Publish(subject, new Order { Id = subject });
            while (received.TryTake(out var line, 1000)) Console.WriteLine(line);
            await subscriber.Unsubscribe<Order>("shop.*.orders");
            // Sent after unsubscribing; only stock.> remains and does not match, so the wait is
            // expected to time out.
            await publisher.Publish("shop.nice.orders", new Order { Id = "after unsubscribe" });
            Console.WriteLine("After unsubscribe: " + (received.TryTake(out var late, 1000) ? late : "nothing received"));
        }

        private static async Task JetStream()
        {
            var scope = IstdNatsFactory.Instance.CiJsScope;
            using var server = new NatsServer("jetstream.conf", scope);
            using var connection = new ConnectionFactory().CreateConnection(scope.Options);
            var management = connection.CreateJetStreamManagementContext();
            // In-memory stream ORDERS capturing every orders.* subject.
            management.AddStream(StreamConfiguration.Builder().WithName("ORDERS").WithSubjects("orders.*").WithStorageType(StorageType.Memory).Build());
            var js = connection.CreateJetStreamContext();
            js.Publish("orders.a", "{\"Id\":\"before\"}"u8.ToArray());
            // The sleeps put since strictly after the before message and ahead of the two after
            // messages.
            Thread.Sleep(50);
            var since = DateTime.UtcNow;
            Thread.Sleep(50);
            js.Publish("orders.a", "{\"Id\":\"after-1\"}"u8.ToArray());
            js.Publish("orders.a", "{\"Id\":\"after-2\"}"u8.ToArray());

            using var manager = new JetStreamManager(scope.Options);
            using var client = new NatsStreamClient(scope, "c", jetStreamManager: manager);
            var received = new BlockingCollection<string>();
            // Starts at since, so the drain that follows is expected to print after-1 and after-2
            // without before.
            await client.SubscribeDurably<Order>("ORDERS", "orders.a", since, order => received.Add(order.Id), true);
            while (received.TryTake(out var id, 1000)) Console.WriteLine("Durable consumer got " + id);
            // Acknowledgement floor and pending count show whether the delivered messages were
            // acknowledged.
            var durable = management.GetConsumerInfo("ORDERS", "ORDERSorders-a-cConsumer");
            Console.WriteLine($"Durable consumer {durable.Name}: acked floor {durable.AckFloor.StreamSeq}, pending acks {durable.NumAckPending}");
            await client.Unsubscribe<Order>("orders.a");
            // Lists the consumers still on ORDERS once the durable subscription is ended.
            Console.WriteLine("After unsubscribe, consumers: [" + string.Join(", ", management.GetConsumerNames("ORDERS")) + "]");

            using var replay = new NatsStreamClient(scope, "r", jetStreamManager: manager);
            // A start one minute before since precedes all three publishes; this client shares the
            // manager with the first.
            await replay.SubscribeWithPullingPreviousMessage<Order>("ORDERS", "orders.a", since.AddMinutes(-1), order => received.Add(order.Id), false, true);
            while (received.TryTake(out var id, 1000)) Console.WriteLine("Temporary consumer got " + id);
            try
            {
                // ORDERS is the only stream created, so MISSING ends in StreamNotFoundException.
                await client.SubscribeDurably<Order>("MISSING", "orders.a", since, _ => { }, true);
            }
            catch (StreamNotFoundException e)
            {
                Console.WriteLine("Missing stream: " + e.Message);
            }
        }

        private static async Task Jwt()
        {
            var scope = IstdNatsFactory.Instance.JwtScope;
            using var server = new NatsServer("jwt.conf", scope);
            var manager = NatsAuthenticationManager.Instance;
            // The manager is a shared instance; Clean runs at the start and end of the job so it
            // leaves no state behind.
            manager.Clean();
            try
            {
                // Called before Init, so it throws, printed as Before Init.
                manager.CreateJwt("early", Nkeys.PublicKeyFromSeed(Nkeys.CreateUserSeed()));
            }
            catch (Exception e)
            {
                Console.WriteLine("Before Init: " + e.Message);
            }

            // Takes the account the server made for jwt.conf, a function giving two permission
            // sets per user, only the second adding secret.>, and 3600.
            manager.Init(server.Account!, _ => (new PermissionSet { Allow = ["orders.>"] }, new PermissionSet { Allow = ["orders.>", "secret.>"] }), 3600);
            using var reader = new NatsClient(Scope(scope, Credentials(manager, "reader")), "reader");
            var received = new BlockingCollection<string>();
            await reader.Subscribe<Order>("orders.>", order => received.Add(order.Id));
            await reader.Subscribe<Order>("secret.>", order => received.Add(order.Id));
            var writerCredentials = Credentials(manager, "writer");
            // The printed exp minus iat shows the validity the manager gives each JWT.
            Console.WriteLine($"Writer JWT: iss {writerCredentials.NatsJwt!.Issuer}, exp - iat = {writerCredentials.NatsJwt.ValidUntilInSeconds - writerCredentials.NatsJwt.IssuedAtInSeconds} s");
            using var writer = new NatsClient(Scope(scope, writerCredentials), "writer");
            await writer.Publish("orders.new", new Order { Id = "allowed order" });
            await writer.Publish("secret.new", new Order { Id = "denied secret" });
            while (received.TryTake(out var id, 1000)) Console.WriteLine("Reader got " + id);
            Console.WriteLine($"Writer state {writer.State}: {writer.ExceptionError?.Message}");

            // With the clock fixed two hours back and the 3600 given to Init, the late user's JWT
            // is past its expiry when it connects, and the catch prints the rejection.
            manager.SetFixedDateTime(DateTimeOffset.UtcNow.AddHours(-2));
            using var late = new NatsClient(Scope(scope, Credentials(manager, "late")), "late");
            try
            {
                late.Connect();
            }
            catch (NatsException e)
            {
                Console.WriteLine("Expired JWT: " + e.InnerException?.Message);
            }

            manager.Clean();
        }

        /// <summary>
        /// A JWT for a new user key, read back through NatsAuthenticationConfiguration.
        /// </summary>
        private static NatsCredentials Credentials(NatsAuthenticationManager manager, string user)
        {
            // A fresh user key per call, so each user has its own identity.
            var seed = Nkeys.CreateUserSeed();
            var configuration = new NatsAuthenticationConfiguration { UserNkey = seed };
            // Item2 of CreateJwt is the encoded JWT; setting Base64Jwt lets the configuration
            // build credentials pairing it with the seed.
            configuration.Base64Jwt = manager.CreateJwt(user, configuration.UserPublicKey!).Item2;
            return configuration.NatsCredentials;
        }

        private static NatsScope Scope(NatsScope scope, NatsCredentials credentials)
        {
            // Sets credentials on the given object and returns it, so later clients built from the
            // same scope use the last credentials set.
            scope.Credentials = credentials;
            return scope;
        }

        private static Task UserPassword()
        {
            // Only the port is given; URL, user and password come from ExternalNatsConfiguration.
            using var server = new NatsServer("userpass.conf", new NatsScope { Port = 4228 });
            var configuration = new ExternalNatsConfiguration();
            using (var connection = new ConnectionFactory().CreateConnection(configuration.Options))
                Console.WriteLine($"{configuration.Options.Url} as {configuration.Username}: {connection.State}");
            // Only the password changes, so the second connection is refused with a NATSException.
            configuration.Password = "wrong";
            try
            {
                new ConnectionFactory().CreateConnection(configuration.Options).Dispose();
            }
            catch (NATSException e)
            {
                Console.WriteLine("Wrong password: " + e.Message);
            }

            // Everything here runs synchronously; a completed task fits the Func<Task> job table.
            return Task.CompletedTask;
        }
    }
}
