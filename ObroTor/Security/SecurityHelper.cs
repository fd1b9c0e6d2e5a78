/*
 * Wraps the hashing and reversible encoding the providers use. Salts come from
 * SecurityProviderFactory by integer seed. Hashes are SHA-256 or SHA-512, given as lowercase hex
 * or Base64Url. Encode serializes objects to JSON, encrypts through Encryption with the given key
 * and Base64Url-encodes the result; Decode undoes these steps in reverse order. The useRandom flag
 * set at construction is passed to every encryption call.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using PrirerenStd.Cryptography;
using PrirerenStd.Security;
using PrirerenStd.Serialization.Json;
using Microsoft.IdentityModel.Tokens;

namespace ObroTor.Security
{
    public class SecurityHelper
    {
        private readonly bool _useRandom;
        public SecurityHelper(bool useRandom = true)
        {
            _useRandom = useRandom;
        }
        public string? GetSalt(int seed)
        {
            return SecurityProviderFactory.Instance.GetSalt(seed);
        }
        public string GetSalts(params int[] seeds)
        {
            // A null salt joins as empty text. Example: seeds (1, 2) whose salts are "ab" and "cd"
            // yield "abcd".
            return string.Join(string.Empty, seeds.Select(SecurityProviderFactory.Instance.GetSalt));
        }
        public string GenerateHash(string data, int saltIndex)
        {
            return GenerateHash(data, GetSalt(saltIndex)!);
        }
        public string GenerateHash(string data, string salt)
        {
            // The seed-0 salt is prefixed to every hash made here, so each result depends on it as
            // well as on the given salt.
            return ComputeSha256Hash(GetSalt(0) + data + salt);
        }
        
        private byte[] _computeSha256Hash(string data)
        {
            using var sha256 = SHA256.Create();
            // Text is hashed as its UTF-8 bytes, so equal strings always give equal digests.
            return sha256.ComputeHash(Encoding.UTF8.GetBytes(data));
        }
        private byte[] _computeSha512Hash(string data)
        {
            using var sha512 = SHA512.Create();
            return sha512.ComputeHash(Encoding.UTF8.GetBytes(data));
        }
        
        public string ComputeSha256Hash(string rawData)
        {
            byte[] bytes = _computeSha256Hash(rawData);
            StringBuilder builder = new StringBuilder();
            foreach (byte t in bytes)
            {
                // Each byte becomes two lowercase hex digits: 32 bytes give 64 characters here,
                // and 64 bytes give 128 in the SHA-512 version.
                builder.Append(t.ToString("x2"));
            }
            return builder.ToString();
        }
        public string ComputeSha512Hash(string rawData)
        {
            byte[] bytes = _computeSha512Hash(rawData);
            StringBuilder builder = new StringBuilder();
            foreach (byte t in bytes)
            {
                builder.Append(t.ToString("x2"));
            }
            return builder.ToString();
        }
        
        public string ComputeSha256Encoded(string data)
        {
            return Base64UrlEncoder.Encode(_computeSha256Hash(data));
        }
        public string ComputeSha512Encoded(string data)
        {
            return Base64UrlEncoder.Encode(_computeSha512Hash(data));
        }
        
        public string Encode<T>(T data, string key)
        {
            var serialize = new JsonSerializer<T>().ToJsonString(data, false);
            return Encode(serialize, key);
        }

        public string Encode(string data, string key)
        {
             // Base64Url output holds only letters, digits, '-' and '_', without padding.
             return Base64UrlEncoder.Encode(Encryption.Encrypt(data, key, _useRandom));   
        }

        public T Decode<T>(string encodedString, string key)
        {
            try
            {
                var dataSerialized = Decode(encodedString, key);
                return new JsonSerializer<T>().FromJsonString(dataSerialized);
            }
            catch (Exception e)
            {
                // A failure in either decryption or JSON parsing is rethrown as one exception that
                // names the target type, with the original kept as the inner exception.
                throw new Exception("Unable to parse " + typeof(T).Name, e);
            }
        }

        public string Decode(string data, string key)
        {
            return Encryption.Decrypt(Base64UrlEncoder.Decode(data), key);
        }
    }
}
