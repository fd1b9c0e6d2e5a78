/*
 * Builds and checks web authentication tokens of the form encrypted data, separator, signature.
 * GenerateEncodedWebToken fills an AuthenticationToken and EncodeToken serializes and encrypts it
 * with a key joined from four salts. Sign then appends a Base64 signature made from a salted
 * SHA-256 hash of the encrypted text. DecodeWebToken splits on the separator, recomputes that
 * signature and compares it in constant time, and only then decrypts.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using PrirerenStd.Security;
using PrirerenStd.Security.Interfaces.Providers;
using PrirerenStd.Security.Token;
using PrirerenStd.Service.Applications;
using PrirerenStd.Service.Rbac.Interfaces;

using Microsoft.IdentityModel.Tokens;

namespace ObroTor.Security
{
    public class AuthTokenSecurityProvider : IAuthTokenSecurityProvider
    {
        private readonly SecurityHelper _securityHelper;
        private readonly string _separator = "-";

        public AuthTokenSecurityProvider()
        {
            _securityHelper = new SecurityHelper();
        }
        internal AuthTokenSecurityProvider(bool useRandom)
        {
            _securityHelper = new SecurityHelper(useRandom);
        }

        internal string EncodeToken(AuthenticationToken token)
        {
            // SecurityHelper serializes the token to JSON, encrypts it and Base64Url-encodes the
            // result.
            var encrypt = _securityHelper.Encode(token, GetEncryptKey());
            return Sign(encrypt);
        }
        
        internal string CreateHash(string data)
        {
            return _securityHelper.GenerateHash(data, _securityHelper.GetSalt(21)!);
        }

        internal string Sign(string encrypt)
        {
            return encrypt + _separator + GetSignature(encrypt);
        }

        private string GetSignature(string data)
        {
            var hash = CreateHash(data);
            // The hash is 64 lowercase hex characters, and the signature is Base64 of their ASCII
            // bytes.
            return Convert.ToBase64String(Encoding.ASCII.GetBytes(hash));
        }

        public AuthenticationToken DecodeWebToken(string encodedToken, ApplicationEndpoint applicationEndpoint)
        {
            var split = encodedToken.Split(_separator);
            // Exactly one separator must be present. Zero or several give the same "Invalid token"
            // error as a bad signature.
            if (split.Length != 2)
                throw new Exception("Invalid token");
            
            var dataEncoded = split[0];
            var signature = split[1];

            var sign = GetSignature(dataEncoded);
            // The comparison time does not depend on where the bytes differ, and inputs of
            // different lengths return false.
            if (!CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(sign), Encoding.UTF8.GetBytes(signature)))
                throw new Exception("Invalid token");

            return _securityHelper.Decode<AuthenticationToken>(dataEncoded, GetEncryptKey());
        }

        public string GenerateEncodedWebToken(IRbacUser user, ApplicationEndpoint applicationEndpoint, string terminalId = "")
        {
            var authenticationToken = new AuthenticationToken()
            {
                ApplicationEndpointId = applicationEndpoint.Id,
                UserId = user.Id,
                TerminalId = terminalId,
                CreationDate = DateTime.UtcNow,
                ExpirationDate = DateTime.UtcNow.Add(TimeSpan.FromDays(60))
            };
            return EncodeToken(authenticationToken);
        }

        public string GetEncryptKey()
        {
            // Salts are concatenated in this seed order; changing the order or the seeds makes
            // tokens encrypted earlier undecryptable.
            return _securityHelper.GetSalts(52, 63, 12, 7);
        }
    }
}
