using ObroTor;
using PrirerenStd.Configuration;
using PrirerenStd.I18n;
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

    /// <summary>
    /// The neumorphic controls (NeoEntry) draw with MAUI's own Border and Shadow, so they need no handler of their own.
    /// </summary>
    public static MauiAppBuilder UseNeoControls(this MauiAppBuilder builder)
    {
        return builder;
    }

    /// <summary>
    /// Sets the languages the app offers and the text tables whose texts SimpleI18nProvider gives.
    /// </summary>
    public static MauiAppBuilder UseLanguages(this MauiAppBuilder builder, string[] languages, Type[] textTables)
    {
        SimpleI18nProvider.Instance.Initialize(languages, textTables);
        return builder;
    }
}
