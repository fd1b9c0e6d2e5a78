/*
 * Runs the ObroDor NATS wrappers against a nats-server started per test from a named
 * configuration. A controller's repliers share a group, so each request is answered once. Typed
 * subscriptions follow NATS subject wildcards and can be removed per handler or per subject.
 * JetStream durable consumers start from a given time, acknowledge and are deleted on unsubscribe.
 * The authentication tests issue user JWTs through NatsAuthenticationManager, whose permissions
 * and expiry the server enforces, and connect with a configured user and password.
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
using PrirerenStd.PublisherSubscriber;
using Examples;
using Xunit;

namespace BackEnd.Tests.ObroDor
{
    /// <summary>
    /// Each test starts the nats-server it needs on the port IstdNatsFactory names.
    /// </summary>
    public class ObroDorTests
    {
        public class Order
        {
            public string Id { get; set; } = "";
        }

        public class Echo : BaseRequest
        {
            public int Number { get; set; }
        }

        /// <summary>
        /// The group "svc-group" and a one second timeout go to the base; Answered counts replies
        /// per replier ClientId.
        /// </summary>
        private class EchoController(NatsScope scope) : NatsControllerBase(scope, "svc", "svc-group", TimeSpan.FromSeconds(1))
        {
            public readonly ConcurrentDictionary<string, int> Answered = new();

            public override void Run()
            {
                // Each foreach iteration has its own replier variable, so every handler records
                // its own ClientId. Handlers are attached before StartReplying begins answering.
                foreach (var replier in _repliers)
                    replier.MessageReceived += _ => Answered.AddOrUpdate(replier.ClientId, 1, (_, n) => n + 1);
                StartReplying<Echo, Order>("svc.echo", request => new Order { Id = "#" + request.Number });
            }
        }

        private static readonly NatsScope Core = IstdNatsFactory.Instance.CiScope;

        /// <summary>
        /// Collects items until none arrives within waitMs, so it returns about waitMs after the
        /// last message; the default wait is one second.
        /// </summary>
        private static List<string> Drain(BlockingCollection<string> received, int waitMs = 1000)
        {
            var lines = new List<string>();
            while (received.TryTake(out var line, waitMs)) lines.Add(line);
            return lines;
        }

        [Fact]
        public async Task RepliersOfOneGroupAnswerEachRequestOnceAndStopEndsLoop()
        {
            using var server = new NatsServer("core.conf", Core);
            var controller = new EchoController(Core);
            controller.Run();
            // Loop runs on the pool until Stop is called.
            var loop = Task.Run(controller.Loop);
            using var client = new NatsClient(Core, "requester");

            for (var i = 0; i < 20; i++)
                Assert.Equal("#" + i, (await client.Request<Order>("svc.echo", new Echo { Number = i })).Id);

            // Twenty answers in total means each request was answered exactly once across the
            // group, with at least two repliers sharing the work; on failure the message lists the
            // counts.
            Assert.Equal(20, controller.Answered.Values.Sum());
            Assert.True(controller.Answered.Count >= 2, string.Join(",", controller.Answered));
            var watch = Stopwatch.StartNew();
            // After Stop, Loop must finish within the 2 s race, and in under 1.5 s by the
            // stopwatch.
            controller.Stop();
            Assert.Same(loop, await Task.WhenAny(loop, Task.Delay(2000)));
            Assert.True(watch.ElapsedMilliseconds < 1500);
        }

        [Fact]
        public async Task TypedPayloadsFollowSubjectPatternsUntilUnsubscribed()
        {
            using var server = new NatsServer("core.conf", Core);
            using var subscriber = new NatsClient(Core, "subscriber");
            using var publisher = new NatsClient(Core, "publisher");
            var received = new BlockingCollection<string>();
            PayloadHandler<Order> one = order => received.Add("one " + order.Id);
            // Two Order handlers may share "stock.>", but a different payload type on that subject
            // is refused.
            await subscriber.Subscribe<Order>("shop.*.orders", order => received.Add("star " + order.Id));
            await subscriber.Subscribe("stock.>", one);
            await subscriber.Subscribe<Order>("stock.>", order => received.Add("two " + order.Id));
            await Assert.ThrowsAsync<NatsSubscribeException>(() => subscriber.Subscribe<Echo>("stock.>", _ => { }));

            // "shop.a.orders" matches the single-token star and "stock.a.b" reaches both stock
            // handlers; "shop.a.b.orders" and "shop.orders" match nothing. Delivery order is not
            // fixed, so the result is sorted.
            foreach (var subject in new[] { "shop.a.orders", "shop.a.b.orders", "shop.orders", "stock.a.b" })
                await publisher.Publish(subject, new Order { Id = subject });
            Assert.Equal(new[] { "one stock.a.b", "star shop.a.orders", "two stock.a.b" }, Drain(received).Order());

            // Unsubscribing with a handler removes only that handler, and with just the type it
            // removes the whole subject, so only "two late" arrives.
            await subscriber.Unsubscribe("stock.>", one);
            await subscriber.Unsubscribe<Order>("shop.*.orders");
            await publisher.Publish("shop.b.orders", new Order { Id = "late" });
            await publisher.Publish("stock.c", new Order { Id = "late" });
            Assert.Equal(new[] { "two late" }, Drain(received));

            // A string where an Order is expected cannot be read as one, leaving the subscriber in
            // MessageInError with the failure kept in ExceptionError.
            await publisher.Publish("stock.d", "not json");
            Drain(received, 300);
            Assert.Equal(PublisherSubscriberClientState.MessageInError, subscriber.State);
            Assert.IsType<NatsMessageReceivedException>(subscriber.ExceptionError);
        }

        [Theory]
        [InlineData("a.*.c", "a.b.c", true)]
        [InlineData("a.*.c", "a.b.x.c", false)]
        [InlineData("a.>", "a.b.c", true)]
        [InlineData("a.>", "a", false)]
        [InlineData("a.b", "aXb", false)]
        public void SubjectPatternsMatchLikeTheServer(string pattern, string subject, bool matches)
        {
            // * matches exactly one token and > matches one or more, so "a.>" misses "a"; the dot
            // is literal, so "aXb" does not match "a.b".
            Assert.Equal(matches, System.Text.RegularExpressions.Regex.IsMatch(subject, NatsClient.GetRegexFromSubject(pattern)));
        }

        [Fact]
        public async Task StreamConsumersDeliverFromTheirStartAckAndAreRemoved()
        {
            var scope = IstdNatsFactory.Instance.CiJsScope;
            using var server = new NatsServer("jetstream.conf", scope);
            using var connection = new ConnectionFactory().CreateConnection(scope.Options);
            var management = connection.CreateJetStreamManagementContext();
            management.AddStream(StreamConfiguration.Builder().WithName("S").WithSubjects("orders.*").WithStorageType(StorageType.Memory).Build());
            var stream = connection.CreateJetStreamContext();
            stream.Publish("orders.a", "{\"Id\":\"old\"}"u8.ToArray());
            // The pauses put "old" strictly before since and "new" after it.
            Thread.Sleep(50);
            var since = DateTime.UtcNow;
            Thread.Sleep(50);
            stream.Publish("orders.a", "{\"Id\":\"new\"}"u8.ToArray());
            stream.Publish("orders.b", "{\"Id\":\"other\"}"u8.ToArray());

            using var manager = new JetStreamManager(scope.Options);
            using var client = new NatsStreamClient(scope, "c", jetStreamManager: manager);
            var received = new BlockingCollection<string>();
            // The durable consumer on "orders.a" starts at since, so only "new" is delivered.
            await client.SubscribeDurably<Order>("S", "orders.a", since, order => received.Add(order.Id), true);
            Assert.Equal(new[] { "new" }, Drain(received));
            // The consumer name joins the stream name, the subject with its dot turned into a
            // dash, the client id and "Consumer".
            var consumer = management.GetConsumerInfo("S", "Sorders-a-cConsumer");
            // An ack floor of 1 with nothing pending shows the one delivered message was
            // acknowledged.
            Assert.Equal((1ul, 0L), (consumer.AckFloor.ConsumerSeq, consumer.NumAckPending));
            await client.Unsubscribe<Order>("orders.a");
            // Unsubscribing deleted the consumer, so subscribing again starts from since once more
            // and redelivers "new".
            Assert.Empty(management.GetConsumerNames("S"));
            await client.SubscribeDurably<Order>("S", "orders.a", since, order => received.Add("again " + order.Id), true);
            Assert.Equal(new[] { "again new" }, Drain(received));
            await client.Unsubscribe<Order>("orders.a");

            // Starting a minute before since takes in "other" on "orders.b", and one consumer
            // remains afterwards.
            await client.SubscribeWithPullingPreviousMessage<Order>("S", "orders.b", since.AddMinutes(-1), order => received.Add(order.Id), false, true);
            Assert.Equal(new[] { "other" }, Drain(received));
            Assert.Single(management.GetConsumerNames("S"));
            await Assert.ThrowsAsync<StreamNotFoundException>(() => client.SubscribeDurably<Order>("MISSING", "orders.a", since, _ => { }, true));
        }

        [Fact]
        public async Task UserJwtIsAcceptedWithItsRightsAndRefusedOnceExpired()
        {
            var scope = IstdNatsFactory.Instance.JwtScope;
            using var server = new NatsServer("jwt.conf", scope);
            var manager = NatsAuthenticationManager.Instance;
            manager.Clean();
            // CreateJwt fails before Init has given the manager an account.
            Assert.Throws<Exception>(() => manager.CreateJwt("early", "U"));
            // The first PermissionSet limits publishing to subjects under the user's name, and the
            // second allows subscribing to all, as the writer checks below show. 600 is the token
            // lifetime in seconds.
            manager.Init(server.Account!, user => (new PermissionSet { Allow = [user + ".>"] }, new PermissionSet { Allow = [">"] }), 600);
            try
            {
                var readerScope = IstdNatsFactory.Instance.JwtScope;
                readerScope.Credentials = Credentials(manager, "reader");
                using var reader = new NatsClient(readerScope, "reader");
                var received = new BlockingCollection<string>();
                await reader.Subscribe<Order>(">", order => received.Add(order.Id));

                scope.Credentials = Credentials(manager, "writer");
                Assert.Equal(scope.Credentials.NatsJwt!.IssuedAtInSeconds + 600, scope.Credentials.NatsJwt.ValidUntilInSeconds);
                using var writer = new NatsClient(scope, "writer");
                await writer.Publish("writer.orders", new Order { Id = "allowed" });
                await writer.Publish("reader.orders", new Order { Id = "denied" });
                Assert.Equal(new[] { "allowed" }, Drain(received));
                // The denied publish puts the writer client in InError.
                Assert.Equal(PublisherSubscriberClientState.InError, writer.State);

                // With the clock fixed an hour back, a 600 second token is already expired, so
                // connecting fails. The fixed time also makes the token identical for the same
                // seed.
                manager.SetFixedDateTime(DateTimeOffset.UtcNow.AddHours(-1));
                scope.Credentials = Credentials(manager, "late");
                Assert.Equal(scope.Credentials.Base64Jwt, Credentials(manager, "late", scope.Credentials.Nkey).Base64Jwt);
                using var late = new NatsClient(scope, "late");
                Assert.Throws<NatsException>(late.Connect);
            }
            finally
            {
                // Clean resets the shared manager for other tests.
                manager.Clean();
            }
        }

        /// <summary>
        /// A JWT for the user key, read back through NatsAuthenticationConfiguration.
        /// </summary>
        private static NatsCredentials Credentials(NatsAuthenticationManager manager, string user, string? seed = null)
        {
            // A new user seed is made unless one is passed. After Base64Jwt is set,
            // NatsCredentials parses the token back, and it must match what CreateJwt returned.
            var configuration = new NatsAuthenticationConfiguration { UserNkey = seed ?? Nkeys.CreateUserSeed() };
            var (jwt, base64) = manager.CreateJwt(user, configuration.UserPublicKey!);
            configuration.Base64Jwt = base64;
            var credentials = configuration.NatsCredentials;
            Assert.Equal((jwt.Issuer, jwt.Name, jwt.UserPublicKey, jwt.ValidUntilInSeconds, configuration.UserNkey),
                (credentials.NatsJwt!.Issuer, credentials.NatsJwt.Name, credentials.NatsJwt.UserPublicKey, credentials.NatsJwt.ValidUntilInSeconds, credentials.Nkey));
            Assert.Equal("ed25519-nkey", credentials.NatsJwt.NatsJwtHeader.Algorithm);
            return credentials;
        }

        [Theory]
        [InlineData("", true)]
        [InlineData("not.a.jwt", false)]
        public void ConfiguredJwtIsEmptyOrParsedElseRefused(string base64Jwt, bool empty)
        {
            var configuration = new NatsAuthenticationConfiguration { Base64Jwt = base64Jwt };
            // Without a token NatsJwt is null; a malformed token throws an exception that quotes
            // it.
            if (empty) Assert.Null(configuration.NatsCredentials.NatsJwt);
            else Assert.Contains(base64Jwt, Assert.Throws<Exception>(() => configuration.NatsJwt).Message);
        }

        [Fact]
        public void ExternalConfigurationConnectsWithUserAndPassword()
        {
            using var server = new NatsServer("userpass.conf", new NatsScope { Port = 4228 });
            var configuration = new ExternalNatsConfiguration();
            // The default ExternalNatsConfiguration connects to the userpass server. Options
            // follows later changes, so a wrong Password is refused.
            using (var connection = new ConnectionFactory().CreateConnection(configuration.Options))
                Assert.Equal(ConnState.CONNECTED, connection.State);
            configuration.Password = "wrong";
            Assert.ThrowsAny<NATSException>(() => new ConnectionFactory().CreateConnection(configuration.Options));
        }
    }
}
