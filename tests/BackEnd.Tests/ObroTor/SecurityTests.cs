/*
 * Checks the security providers that SecurityProviderFactory hands out once the constructor has
 * set a salt secret, stored a TransactionConfiguration and run
 * ObroTorInitializer.InitializeDefault. Password hashes must be repeatable and case-sensitive.
 * Dated tokens must give back their date and allow a new token only after enough time has passed.
 * Web tokens must decode to the same user, endpoint and terminal and reject altered text. Public
 * transactions must report a distinct TransactionStatus for success, a stale time, a broken
 * signature and an unknown version.
 */
using ObroTor;
using ObroTor.Security;
using PrirerenStd.Configuration;
using PrirerenStd.Security;
using PrirerenStd.Security.Interfaces.Providers;
using PrirerenStd.Security.Transaction.Configuration;
using PrirerenStd.Security.Transaction.Interfaces;
using PrirerenStd.Security.Transaction.Model;
using PrirerenStd.Service.Applications;
using PrirerenStd.Service.Rbac.Interfaces;
using ObroTor.Transaction;
using Xunit;

namespace BackEnd.Tests.ObroTor
{
    public class SecurityTests
    {
        private class TestUser : IRbacUser
        {
            public string Id => "user-1";
        }

        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every test. It also puts
        /// back the "public-key" configuration that PayloadIsReadableOnlyWithTheConfiguredKey
        /// replaces.
        /// </summary>
        public SecurityTests()
        {
            Environment.SetEnvironmentVariable(SecurityProviderFactory.SaltSecretVariable, "test-secret");
            ConfigurationProvider.Instance.SetConfiguration(new TransactionConfiguration { PublicTransactionKey = "public-key" });
            ObroTorInitializer.InitializeDefault();
        }

        [Fact]
        public void PasswordsAreHashedAndDatedTokensJudged()
        {
            var auth = SecurityProviderFactory.Instance.GetProvider<IAuthSecurityProvider>();
            // The hash is repeatable for the same input, differs from the plain text, and changes
            // when only the letter case changes.
            Assert.Equal(auth.HashPassword("secret"), auth.HashPassword("secret"));
            Assert.NotEqual("secret", auth.HashPassword("secret"));
            Assert.NotEqual(auth.HashPassword("secret"), auth.HashPassword("Secret"));

            var date = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            string token = auth.GenerateTokenWithDate(date);
            Assert.Equal(date, auth.GetDateFromToken(token));
            Assert.Null(auth.GetDateFromToken("not-a-token"));
            // 119 seconds after the token's date is refused and 121 seconds is allowed, so the
            // wait before a new token lies between those two values.
            Assert.False(auth.CanGenerateNewToken(token, date.AddSeconds(119)));
            Assert.True(auth.CanGenerateNewToken(token, date.AddSeconds(121)));
            // An empty token needs no date, so a new token may always be made.
            Assert.True(auth.CanGenerateNewToken(string.Empty));
        }

        [Fact]
        public void WebTokenIsDecodedBackAndTamperingRefused()
        {
            var tokens = SecurityProviderFactory.Instance.GetProvider<IAuthTokenSecurityProvider>();
            var endpoint = new ApplicationEndpoint("endpoint-1", "App", "theme", "a@b.c", "http://localhost", new Application("app", "App", AccessMode.User));

            string encoded = tokens.GenerateEncodedWebToken(new TestUser(), endpoint, "terminal-1");
            var token = tokens.DecodeWebToken(encoded, endpoint);

            Assert.Equal(("user-1", "endpoint-1", "terminal-1"), (token.UserId, token.ApplicationEndpointId, token.TerminalId));
            // The token must stay valid for more than 59 days from now.
            Assert.True(token.ExpirationDate > DateTime.UtcNow.AddDays(59));
            // Changes only the first character, and always to a different one: "Abc" becomes "Bbc"
            // and "Bcd" becomes "Acd".
            string tampered = (encoded[0] == 'A' ? "B" : "A") + encoded[1..];
            Assert.ThrowsAny<Exception>(() => tokens.DecodeWebToken(tampered, endpoint));
            Assert.ThrowsAny<Exception>(() => tokens.DecodeWebToken(encoded.Replace("-", ""), endpoint));
        }

        [Fact]
        public void PublicTransactionIsDecodedAndJudged()
        {
            var transactions = SecurityProviderFactory.Instance.GetProvider<ITransactionSecurityProvider>();
            var transaction = transactions.GeneratePublicTransaction(new TransactionConfiguration { PublicTransactionKey = "payload" });

            var (payload, status) = transactions.DecodePublicTransaction<TransactionConfiguration>(transaction);
            Assert.Equal((TransactionStatus.TransactionSuccess, "payload"), (status, payload.PublicTransactionKey));

            // A second provider, built with a time 301 seconds in the past, signs a transaction
            // that the default provider then rejects as too old.
            var stale = new TransactionSecurityProvider(true, DateTime.UtcNow.AddSeconds(-301)).GeneratePublicTransaction("x");
            Assert.Equal(TransactionStatus.TransactionInvalidTime, transactions.DecodePublicTransaction(stale).transactionStatus);

            // Putting "forged" in front of a valid signed payload must break the public signature
            // check.
            var forged = new PublicSignedTransaction { EncodedSignedPayload = "forged" + transaction.EncodedSignedPayload, Version = TransactionProtocolVersion.Version1 };
            Assert.Equal(TransactionStatus.TransactionInvalidPublicSignature, transactions.DecodePublicTransaction(forged).transactionStatus);

            // The same transaction that decoded successfully above is refused once its version is
            // set to Unknown.
            transaction.Version = TransactionProtocolVersion.Unknown;
            Assert.Equal(TransactionStatus.TransactionVersionNotSupported, transactions.DecodePublicTransaction(transaction).transactionStatus);
        }

        [Fact]
        public void PayloadIsReadableOnlyWithTheConfiguredKey()
        {
            // Takes the second dot-separated part of the signed payload, which is the part
            // DecodePayload is given.
            string encoded = new TransactionSecurityProvider().GeneratePublicTransaction("x").EncodedSignedPayload.Split('.')[1];
            // Decoding fails once the configured key differs from the one used to encode.
            ConfigurationProvider.Instance.SetConfiguration(new TransactionConfiguration { PublicTransactionKey = "other-key" });
            Assert.ThrowsAny<Exception>(() => new TransactionSecurityProvider().DecodePayload(encoded));
        }
    }
}
