/*
 * Hashes a password, makes a dated token and reads its date back, then generates and decodes a
 * public transaction, all through the security providers after default initialization. The public
 * transaction key is read from the environment and stored in the transaction configuration before
 * InitializeDefault runs; providers are then taken from SecurityProviderFactory by interface.
 */
using ObroTor;
using PrirerenStd.Configuration;
using PrirerenStd.Security;
using PrirerenStd.Security.Interfaces.Providers;
using PrirerenStd.Security.Transaction.Configuration;
using PrirerenStd.Security.Transaction.Interfaces;

namespace Examples
{
    /// <summary>
    /// 009: a password hashed, a dated token and a public transaction made and read back.
    /// The salt secret comes from PRIREREN_SALT_SECRET and the public key from PRIREREN_PUBLIC_TRANSACTION_KEY.
    /// Argument: the password.
    /// </summary>
    public static class ObroTorExample
    {
        public static Task Run(string[] args)
        {
            // A missing variable stops the run with an exception before anything is initialized.
            ConfigurationProvider.Instance.GetConfiguration<TransactionConfiguration>().PublicTransactionKey =
                Environment.GetEnvironmentVariable("PRIREREN_PUBLIC_TRANSACTION_KEY") ?? throw new InvalidOperationException("Set PRIREREN_PUBLIC_TRANSACTION_KEY");
            ObroTorInitializer.InitializeDefault();

            var auth = SecurityProviderFactory.Instance.GetProvider<IAuthSecurityProvider>();
            // Hashes the first argument, or the empty string when none is given.
            Console.WriteLine("Hash: " + auth.HashPassword(args.Length > 0 ? args[0] : string.Empty));
            string token = auth.GenerateTokenWithDate();
            // Prints the token, its embedded date in round-trip format, and whether a new token
            // may be made now.
            Console.WriteLine($"Dated token: {token} -> {auth.GetDateFromToken(token):O}, new one allowed now: {auth.CanGenerateNewToken(token)}");

            var transactions = SecurityProviderFactory.Instance.GetProvider<ITransactionSecurityProvider>();
            var transaction = transactions.GeneratePublicTransaction("{\"hello\":\"world\"}");
            Console.WriteLine("Public transaction: " + transaction.EncodedSignedPayload);
            // Decodes the transaction just made, pairing the encoded and decoded forms in the
            // output.
            Console.WriteLine("Decoded: " + transactions.DecodePublicTransaction(transaction));
            return Task.CompletedTask;
        }
    }
}
