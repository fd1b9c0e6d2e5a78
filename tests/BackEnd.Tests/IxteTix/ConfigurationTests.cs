/*
 * Checks that the desktop configuration provider keeps a configuration between runs, in plain
 * files, in ciphered files and in environment variables. A run is simulated by building a new
 * provider and initializing the shared ConfigurationProvider singleton with it. The file tests
 * then change and save a value and read it back through a fresh provider pointed at the same
 * folder.
 */
using IxteTix.Configuration;
using PrirerenStd.Configuration;
using PrirerenStd.Security.Transaction.Configuration;
using Xunit;

namespace BackEnd.Tests.IxteTix
{
    public class ConfigurationTests
    {
        /// <summary>
        /// Points the provider at the given folder and installs it in the singleton; calling it
        /// again with the same folder acts as a new run.
        /// </summary>
        private static ConfigurationProviderDesktop MakeProvider(StorageMode mode, string folder)
        {
            var provider = new ConfigurationProviderDesktop("BackEndTests", "1.0", mode) { _configurationPathOverride = folder };
            ConfigurationProvider.Instance.Initialize(provider, provider.GetConfigurationPath());
            return provider;
        }

        [Theory]
        [InlineData(StorageMode.File)]
        [InlineData(StorageMode.CipherFile)]
        public void ConfigurationIsKeptAcrossRunsInFiles(StorageMode mode)
        {
            // A new temporary folder each run, so the single-file assertion sees only this test's
            // file.
            string folder = Directory.CreateTempSubdirectory().FullName;
            MakeProvider(mode, folder);
            var configuration = ConfigurationProvider.Instance.GetConfiguration<TransactionConfiguration>();
            string file = Assert.Single(Directory.GetFiles(folder));
            // The first read writes the defaults, with ExpirationTime 300; a plain file is read as
            // text, a ciphered one through Load on a new provider.
            Assert.Contains("\"ExpirationTime\":300", mode == StorageMode.File ? File.ReadAllText(file) : new ConfigurationProviderDesktop("BackEndTests", "1.0", mode).Load(folder, nameof(TransactionConfiguration), null));

            configuration.ExpirationTime = 42;
            ConfigurationProvider.Instance.SaveConfiguration<TransactionConfiguration>();
            MakeProvider(mode, folder);

            Assert.Equal(42, ConfigurationProvider.Instance.GetConfiguration<TransactionConfiguration>().ExpirationTime);
            // A ciphered file has no ".json" extension and its text does not contain the key name
            // in clear.
            if (mode == StorageMode.CipherFile)
            {
                Assert.False(file.EndsWith(".json"));
                Assert.DoesNotContain("ExpirationTime", File.ReadAllText(file));
            }
            else
            {
                Assert.Equal(Path.Combine(folder, "TransactionConfiguration.json"), file);
            }
        }

        [Fact]
        public void ConfigurationIsKeptAcrossRunsInEnvironmentVariables()
        {
            var provider = new ConfigurationProviderDesktop("BackEndTests", "1.0", StorageMode.EnvironmentVariable);
            string prefix = provider.GetConfigurationPath();
            // The prefix is built from the application name and version, upper-cased, with the dot
            // replaced by an underscore.
            Assert.Equal("PRIREREN_BACKENDTESTS_1_0", prefix);
            provider.Save(prefix, "Env", "{\"Port\":8080,\"Name\":\"it's\",\"Since\":\"2025-01-02T03:04:05Z\"}");

            // A new provider reads the saved values back over the given defaults; the numbers come
            // back as strings, as Port shows.
            string? loaded = new ConfigurationProviderDesktop("BackEndTests", "1.0", StorageMode.EnvironmentVariable).Load(prefix, "Env", "{\"Port\":1,\"Name\":null,\"Since\":null}");

            Assert.Equal("{\"Port\":\"8080\",\"Name\":\"it's\",\"Since\":\"2025-01-02T03:04:05Z\"}", loaded);
            Assert.Null(provider.Load(prefix, "Missing", null));
            // A missing name with no default loads as null, and a nested object cannot be saved as
            // variables.
            Assert.Throws<Exception>(() => provider.Save(prefix, "Env", "{\"Nested\":{\"Port\":1}}"));
        }
    }
}
