namespace PrirerenStd.Cryptography
{
    using System;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// AES-256 encryption with a key derived from a text key; the output is base64 text holding the IV and the cipher.
    /// </summary>
    public static class Encryption
    {
        /// <param name="useRandom">A random IV, so the same data gives another text each time; else the IV comes from the key.</param>
        public static string Encrypt(string data, string key, bool useRandom)
        {
            using Aes aes = MakeAes(key);
            if (useRandom)
            {
                aes.GenerateIV();
            }

            byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(data), aes.IV);
            return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
        }

        public static string Decrypt(string data, string key)
        {
            byte[] bytes = Convert.FromBase64String(data);
            using Aes aes = MakeAes(key);
            return Encoding.UTF8.GetString(aes.DecryptCbc(bytes.AsSpan(16), bytes.AsSpan(0, 16)));
        }

        private static Aes MakeAes(string key)
        {
            byte[] material = SHA512.HashData(Encoding.UTF8.GetBytes(key));
            Aes aes = Aes.Create();
            aes.Key = material[..32];
            aes.IV = material[32..48];
            return aes;
        }
    }

    public static class Hasher
    {
        /// <summary>
        /// A keyed hash in lower-case hexadecimal, usable as a file name.
        /// </summary>
        public static string MakePathCompatibleHash(string data, string key)
        {
            return Convert.ToHexStringLower(HMACSHA256.HashData(Encoding.UTF8.GetBytes(key), Encoding.UTF8.GetBytes(data)));
        }
    }
}
