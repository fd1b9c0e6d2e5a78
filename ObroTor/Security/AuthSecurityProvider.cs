/*
 * Hashes passwords with a factory salt and makes random tokens. It also makes encrypted tokens
 * that carry a UTC timestamp, which are later decrypted to enforce a 120-second wait before a new
 * token may be issued. SecurityHelper does the hashing and encryption. GenerateTokenWithDate and
 * GetDateFromToken use the same salt seed, which the round trip depends on.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using PrirerenStd.Security.Interfaces.Providers;
using PrirerenStd.SystemExt;

using Microsoft.IdentityModel.Tokens;

namespace ObroTor.Security
{
    public class AuthSecurityProvider : IAuthSecurityProvider
    {
        private readonly SecurityHelper _securityHelper;

        public AuthSecurityProvider(bool useRandom = true)
        {
            _securityHelper = new SecurityHelper(useRandom);
        }

        public string HashPassword(string password)
        {
            return _securityHelper.GenerateHash(password, _securityHelper.GetSalt(2)!);
        }

        public string GenerateToken()
        {
            string pool = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            // Each of the 30 characters is picked at random from text made by Base64-encoding the
            // pool and then Base64Url-encoding that result. The token's alphabet is therefore the
            // characters of that encoded text, not the pool itself.
            return new string(Enumerable.Repeat(Base64UrlEncoder.Encode(Convert
                .ToBase64String(System.Text.Encoding.ASCII.GetBytes(pool))), 30)
                .Select(s => s[RandomNumberGenerator.GetInt32(s.Length)]).ToArray());
        }

        public string GenerateTokenWithDate(DateTime? currentDate = null)
        {
            // The invariant-culture default format keeps the date only to whole seconds, and that
            // text is what GetDateFromToken parses back.
            var token = (currentDate ??= DateTime.UtcNow)
                .ToString(CultureInfo.InvariantCulture);
            return _securityHelper.Encode(token, _securityHelper.GetSalt(28)!);
        }

        public DateTime? GetDateFromToken(string token)
        {
            try
            {
                return DateTime.Parse(_securityHelper.Decode(token, _securityHelper.GetSalt(28)!),
                    CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                // Any decryption or parse failure yields null instead of throwing.
                return null;
            }
        }

        public bool CanGenerateNewToken(string token, DateTime? currentDate = null)
        {
            currentDate ??= DateTime.UtcNow;

            if (!string.IsNullOrEmpty(token))
            {
                DateTime? tokenDate = GetDateFromToken(token);
                // Example: a token dated 10:00:00 checked at 10:01:30 gives 10:02:00 > 10:01:30,
                // so false. From 10:02:00 on, true is returned. An unreadable token gives a null
                // date, the lifted comparison is false, and true is returned.
                if (tokenDate + TimeSpan.FromSeconds(120) > currentDate)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
