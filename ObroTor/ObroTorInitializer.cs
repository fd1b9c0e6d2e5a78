/*
 * Registers the default providers for passwords and tokens, web tokens and transactions in the
 * shared SecurityProviderFactory. Each is keyed by its interface, so later lookups of that
 * interface resolve to these instances.
 */
using ObroTor.Security;
using PrirerenStd.Security;
using PrirerenStd.Security.Interfaces.Providers;
using PrirerenStd.Security.Transaction;
using PrirerenStd.Security.Transaction.Interfaces;
using PrirerenStd.Security.Transaction.Model;
using ObroTor.Transaction;
namespace ObroTor
{
    public static class ObroTorInitializer
    {
        public static void InitializeDefault()
        {
            // The true argument goes to the SecurityHelper each provider builds, and from there to
            // every encryption call.
            SecurityProviderFactory.Instance.AddProvider<IAuthSecurityProvider>(new AuthSecurityProvider(true));
            SecurityProviderFactory.Instance.AddProvider<IAuthTokenSecurityProvider>(new AuthTokenSecurityProvider());
            SecurityProviderFactory.Instance.AddProvider<ITransactionSecurityProvider>(new TransactionSecurityProvider(true));
        }
    }
}
