namespace PrirerenStd.Security
{
    using System;
    using System.Collections.Concurrent;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// Holds the registered security providers, one per interface, and the salts they hash with.
    /// </summary>
    public class SecurityProviderFactory
    {
        /// <summary>
        /// The environment variable that supplies the secret every salt is derived from.
        /// </summary>
        public const string SaltSecretVariable = "PRIREREN_SALT_SECRET";

        public static SecurityProviderFactory Instance { get; } = new SecurityProviderFactory();

        private readonly ConcurrentDictionary<Type, object> _providers = new ConcurrentDictionary<Type, object>();

        public void AddProvider<T>(T provider)
        {
            this._providers[typeof(T)] = provider!;
        }

        public T GetProvider<T>()
        {
            return this._providers.TryGetValue(typeof(T), out object? provider) ? (T)provider : default!;
        }

        /// <summary>
        /// The salt of a seed: a keyed hash of the seed with the secret the run supplies.
        /// </summary>
        public string? GetSalt(int seed)
        {
            string secret = Environment.GetEnvironmentVariable(SaltSecretVariable)
                ?? throw new InvalidOperationException($"The salt secret is not configured: set {SaltSecretVariable}.");
            return Convert.ToHexStringLower(HMACSHA256.HashData(Encoding.UTF8.GetBytes(secret), BitConverter.GetBytes(seed)));
        }
    }
}
