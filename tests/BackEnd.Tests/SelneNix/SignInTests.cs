using Microsoft.Maui.Hosting;
using ObroTor.Security;
using PhoneDevice;
using PrirerenStd.Configuration;
using PrirerenStd.Security;
using PrirerenStd.Security.Transaction.Configuration;
using PrirerenStd.Service.Applications;
using SelneNix.Configuration;
using SelneNix.Services;
using SignInApi;
using Xunit;

namespace BackEnd.Tests.SelneNix
{
    /// <summary>
    /// The app's sign-in services against the sign-in service stand-in, set up as the host does.
    /// </summary>
    public class SignInTests : IDisposable
    {
        private const string Endpoint = "userApp_test", AppUrl = "https://app.test/", Mail = "alice@test.com";

        /// <summary>
        /// Maps the test endpoint to AppUrl, which a successful login stores as the user's
        /// ApplicationUrl.
        /// </summary>
        private readonly SignInStandIn _standIn = SignInStandIn.Start(0, new Dictionary<string, string> { [Endpoint] = AppUrl });

        /// <summary>
        /// A singleton shared by every test; it is the configurations replaced in the constructor
        /// that give each test a clean start.
        /// </summary>
        private readonly BlazorApplicationService _service = BlazorApplicationService.Instance;

        public SignInTests()
        {
            Environment.SetEnvironmentVariable(SecurityProviderFactory.SaltSecretVariable, "test-secret");
            // New configuration objects for each test, so terminal and user state from an earlier
            // test does not carry over.
            ConfigurationProvider.Instance.SetConfiguration(new TransactionConfiguration());
            ConfigurationProvider.Instance.SetConfiguration(new TerminalTransactionConfiguration());
            ConfigurationProvider.Instance.SetConfiguration(new UserInformation());
            ConfigurationProvider.Instance.SetConfiguration(new MauiTransactionConfiguration { ApplicationAuthenticationUrl = _standIn.Url, ApplicationEndpointId = Endpoint, PreSalt = "pre", PostSalt = "post" });
            new PhoneDeviceInfo().Install("device-1");
            MauiApp.CreateBuilder().UseSelneNix().UsePublicTransactionKey("public-key");
        }

        /// <summary>
        /// Read from the provider each time, so a write such as the stale key at 431 changes the
        /// stored configuration.
        /// </summary>
        private static TerminalTransactionConfiguration Terminal => ConfigurationProvider.Instance.GetConfiguration<TerminalTransactionConfiguration>();

        private static UserInformation User => ConfigurationProvider.Instance.GetConfiguration<UserInformation>();

        public void Dispose() => _standIn.Dispose();

        [Fact]
        public void TerminalIsRegisteredAndLoaded()
        {
            Assert.False(_service.CanAutoLogin());

            Assert.True(Terminal.IsValid());
            Assert.Equal(Terminal.TerminalTransactionKey, _standIn.GetTerminal(Terminal.TerminalId)?.TerminalTransactionKey);
            Assert.Equal(Terminal.TerminalId, TerminalService.Instance.CurrentTerminal?.Id);
        }

        [Fact]
        public void RegisteredUserLogsInAndWrongPasswordIsRefused()
        {
            Assert.Equal((true, "success"), _service.TryRegister(Mail, "pw"));
            // Logging out after registering makes the next login go through the service on its
            // own.
            _service.Logout();

            // The mail is given with spaces and capitals but is stored as Mail, so it is trimmed
            // and lower-cased before use.
            Assert.Equal((true, "success"), _service.TryLogin(" Alice@Test.com ", "pw"));
            Assert.Equal((Mail, AppUrl), (User.Mail, User.ApplicationUrl));
            var endpoint = new ApplicationEndpoint(Endpoint, Endpoint, "", "", AppUrl, new Application(Endpoint, Endpoint, AccessMode.User));
            // The token the user receives was issued for this terminal.
            Assert.Equal(Terminal.TerminalId, new AuthTokenSecurityProvider().DecodeWebToken(User.Token!, endpoint).TerminalId);

            // Passwords are case-sensitive: "Pw" is refused, and the state is reported in the
            // message.
            Assert.Equal((false, "State 'BadCredentials', "), _service.TryLogin(Mail, "Pw"));
            ConfigurationProvider.Instance.GetConfiguration<MauiTransactionConfiguration>().ApplicationAuthenticationUrl = null;
            // Without a service URL, login fails with this message.
            Assert.Equal((false, "ApplicationAuthenticationUrl not defined"), _service.TryLogin(Mail, "pw"));
        }

        [Fact]
        public void ResetPasswordIsSentForAKnownMail()
        {
            _service.TryRegister(Mail, "pw");

            Assert.Equal((true, "success"), _service.TrySendResetPassword(Mail));
            // An unknown mail also reports success, but only the registered mail is sent a reset.
            Assert.Equal((true, "success"), _service.TrySendResetPassword("bob@test.com"));
            Assert.Equal([Mail], _standIn.ResetMailsSent);
            ConfigurationProvider.Instance.GetConfiguration<MauiTransactionConfiguration>().ApplicationEndpointId = null;
            // Without an endpoint id, the reset request fails.
            Assert.False(_service.TrySendResetPassword(Mail).success);
        }

        [Fact]
        public void LogoutClearsTokenAndAutoLogin()
        {
            _service.TryRegister(Mail, "pw");
            Assert.True(_service.TryLogin(Mail, "pw").success);
            Assert.True(_service.CanAutoLogin());

            _service.Logout();

            Assert.Null(User.Token);
            Assert.False(_service.CanAutoLogin());
        }

        [Fact]
        public void TerminalTheServiceRefusesIsRegisteredAgain()
        {
            _service.TryRegister(Mail, "pw");
            string id = Terminal.TerminalId;
            Terminal.TerminalTransactionKey = "stale";
            TerminalService.Instance.LoadCurrentTerminal();

            Assert.True(_service.TryLogin(Mail, "pw").success);
            Assert.Equal(id, Terminal.TerminalId);
            Assert.Equal(_standIn.GetTerminal(id)?.TerminalTransactionKey, TerminalService.Instance.CurrentTerminal?.TerminalTransactionKey);
        }

        [Fact]
        public void NoServiceLeavesTheTerminalUnregistered()
        {
            _standIn.Dispose();

            Assert.False(_service.CanAutoLogin());
            Assert.StartsWith("Fail : ", _service.TryLogin(Mail, "pw").message);
            // With no service reachable, no terminal is registered.
            Assert.False(Terminal.IsValid());
        }
    }
}
