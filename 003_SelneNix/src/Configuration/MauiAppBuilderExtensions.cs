using ObroTor;
using PrirerenStd.Configuration;
using PrirerenStd.Security;
using PrirerenStd.Security.Transaction.Configuration;
using PrirerenStd.Security.Transaction.Interfaces;
using SelneNix.Security.Transaction;

namespace SelneNix.Configuration;

public static class MauiAppBuilderExtensions
{
    /// <summary>
    /// Registers the security providers, with this phone's terminal as the one terminal transactions are signed for.
    /// </summary>
    public static MauiAppBuilder UseSelneNix(this MauiAppBuilder builder)
    {
        ObroTorInitializer.InitializeDefault();
        SecurityProviderFactory.Instance.AddProvider<ITerminalSecurityProvider>(new TerminalSecurityProvider());
        return builder;
    }

    /// <summary>
    /// Sets the key public transactions (the terminal registration) are signed with.
    /// </summary>
    public static MauiAppBuilder UsePublicTransactionKey(this MauiAppBuilder builder, string publicTransactionKey)
    {
        ConfigurationProvider.Instance.GetConfiguration<TransactionConfiguration>().PublicTransactionKey = publicTransactionKey;
        return builder;
    }
}
