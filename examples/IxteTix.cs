using IxteTix.Configuration;
using PrirerenStd.Configuration;
using PrirerenStd.Security.Transaction.Configuration;

namespace Examples
{
    /// <summary>
    /// 012: a configuration kept across runs. Argument: the storage mode (File, CipherFile or EnvironmentVariable).
    /// Each run prints the stored configuration, then stores it again with ExpirationTime one higher.
    /// </summary>
    public static class IxteTixExample
    {
        public static Task Run(string[] args)
        {
            var mode = Enum.Parse<StorageMode>(args.Length > 0 ? args[0] : nameof(StorageMode.File));
            var handler = new ConfigurationProviderDesktop(mode);
            ConfigurationProvider.Instance.Initialize(handler, handler.GetConfigurationPath());

            var configuration = ConfigurationProvider.Instance.GetConfiguration<TransactionConfiguration>();
            Console.WriteLine($"{mode} at {handler.GetConfigurationPath()}: ExpirationTime={configuration.ExpirationTime}, FutureTime={configuration.FutureTime}");
            configuration.ExpirationTime++;
            ConfigurationProvider.Instance.SaveConfiguration<TransactionConfiguration>();
            Console.WriteLine($"Saved ExpirationTime={configuration.ExpirationTime}");
            return Task.CompletedTask;
        }
    }
}
