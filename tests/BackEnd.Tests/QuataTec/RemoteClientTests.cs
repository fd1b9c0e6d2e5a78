using System.Net;
using ObroTor;
using PrirerenStd.Configuration;
using PrirerenStd.Security;
using PrirerenStd.Security.Transaction.Configuration;
using PrirerenStd.Security.Transaction.Interfaces;
using PrirerenStd.Security.Transaction.Model;
using PrirerenStd.Service.Rbac.Enums;
using PrirerenStdDatabase.Service.Applications.Models;
using QuataTec;
using SignInApi;
using SyleTra.Controller.ApplicationForm;
using SyleTra.Controller.TerminalForm;
using Xunit;

namespace BackEnd.Tests.QuataTec
{
    /// <summary>
    /// QuataTec's remote clients against the sign-in service stand-in, signing for the terminals this test holds.
    /// </summary>
    public class RemoteClientTests : IDisposable, ITerminalSecurityProvider
    {
        /// <summary>
        /// Maps the endpoint id "app" to the URL that the register and login results must carry
        /// back.
        /// </summary>
        private readonly SignInStandIn _standIn = SignInStandIn.Start(0, new Dictionary<string, string> { ["app"] = "https://app.test/" });

        /// <summary>
        /// Terminals this test can sign for; the key of each entry is what the clients sign with.
        /// </summary>
        private readonly List<ITerminal> _terminals = new();

        public RemoteClientTests()
        {
            Environment.SetEnvironmentVariable(SecurityProviderFactory.SaltSecretVariable, "test-secret");
            ConfigurationProvider.Instance.SetConfiguration(new TransactionConfiguration { PublicTransactionKey = "public-key" });
            ObroTorInitializer.InitializeDefault();
            // Registered after InitializeDefault, so that terminal lookups reach GetTerminal.
            SecurityProviderFactory.Instance.AddProvider<ITerminalSecurityProvider>(this);
        }

        /// <summary>
        /// Gives the first terminal with that id, or null when none is held, as for "none" in the
        /// refusal test.
        /// </summary>
        public ITerminal? GetTerminal(string terminalId) => _terminals.Find(t => t.Id == terminalId);

        public void Dispose() => _standIn.Dispose();

        private string RegisterTerminal()
        {
            var result = TerminalRemoteClientFactory.MakeRemoteClient(_standIn.Url).RegisterTerminal(new Terminal { TerminalPrint = "print", Model = "m" });
            Assert.Equal(TerminalRegisterResultState.Success, result.State);
            _terminals.Add(new HeldTerminal(result.TerminalId, result.TerminalTransactionKey));
            return result.TerminalId;
        }

        [Fact]
        public void UserIsRegisteredAndLoggedInThroughTheClients()
        {
            string terminalId = RegisterTerminal();
            var client = ApplicationRemoteClientFactory.MakeRemoteClient(_standIn.Url, terminalId);

            var registered = client.Register(new RegisterArgs { Email = "a@b.c", PasswordHash = "h", Language = "en", ApplicationEndpointId = "app", TerminalId = terminalId });
            var login = client.Login(new LoginArgs { Email = "a@b.c", PasswordHash = "h", ApplicationEndpointId = "app", TerminalId = terminalId });
            client.ForgotPassword("a@b.c", "app");

            Assert.Equal((RegisterResultState.Success, "https://app.test/"), (registered.State, registered.Url));
            Assert.Equal((AuthenticationResult.Success, "https://app.test/"), (login.State, login.Url));
            Assert.False(string.IsNullOrEmpty(login.Token));
            Assert.Equal(["a@b.c"], _standIn.ResetMailsSent);
        }

        [Fact]
        public void TerminalTransactionsOfAnUnknownTerminalAreRefused()
        {
            string terminalId = RegisterTerminal();
            _terminals.Add(new HeldTerminal("ghost", "key"));
            _terminals[0] = new HeldTerminal(terminalId, "wrong-key");

            // No terminal is held for "none", so the client fails before any request gets an
            // answer; the message is checked at 166.
            var notHeld = Assert.ThrowsAny<Exception>(() => ApplicationRemoteClientFactory.MakeRemoteClient(_standIn.Url, "none").ForgotPassword("a@b.c", "app"));
            var unknown = Assert.Throws<HttpRequestException>(() => ApplicationRemoteClientFactory.MakeRemoteClient(_standIn.Url, "ghost").ForgotPassword("a@b.c", "app"));
            // A known id signed with the wrong key is answered with 401 and
            // TransactionInvalidPublicSignature.
            var badKey = Assert.Throws<HttpRequestException>(() => ApplicationRemoteClientFactory.MakeRemoteClient(_standIn.Url, terminalId).ForgotPassword("a@b.c", "app"));

            Assert.Contains("Terminal Id is not valid", notHeld.Message);
            Assert.Equal((HttpStatusCode.Unauthorized, true), (unknown.StatusCode, unknown.Message.Contains(nameof(TransactionStatus.TransactionTerminalNotFound))));
            Assert.Equal((HttpStatusCode.Unauthorized, true), (badKey.StatusCode, badKey.Message.Contains(nameof(TransactionStatus.TransactionInvalidPublicSignature))));
        }

        private sealed record HeldTerminal(string Id, string TerminalTransactionKey) : ITerminal
        {
            /// <summary>
            /// Every held terminal reports Enabled, so terminal state plays no part in these
            /// refusals.
            /// </summary>
            public TerminalState State => TerminalState.Enabled;
        }
    }
}
