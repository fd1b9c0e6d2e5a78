/*
 * Declares the contracts for the authentication security providers and the token they decode. One
 * contract hashes passwords and makes tokens that can carry a date. The other encodes a user's web
 * token for an application endpoint and decodes it back into an AuthenticationToken.
 */
namespace PrirerenStd.Security.Interfaces.Providers
{
    using System;

    using PrirerenStd.Security.Token;
    using PrirerenStd.Service.Applications;
    using PrirerenStd.Service.Rbac.Interfaces;

    public interface IAuthSecurityProvider
    {
        string HashPassword(string password);

        string GenerateToken();

        /// <summary>
        /// currentDate is optional here and in CanGenerateNewToken, so the implementation picks the
        /// date when it is null.
        /// </summary>
        string GenerateTokenWithDate(DateTime? currentDate = null);

        DateTime? GetDateFromToken(string token);

        bool CanGenerateNewToken(string token, DateTime? currentDate = null);
    }

    public interface IAuthTokenSecurityProvider
    {
        AuthenticationToken DecodeWebToken(string encodedToken, ApplicationEndpoint applicationEndpoint);

        string GenerateEncodedWebToken(IRbacUser user, ApplicationEndpoint applicationEndpoint, string terminalId = "");

        string GetEncryptKey();
    }
}

namespace PrirerenStd.Security.Token
{
    using System;

    public class AuthenticationToken
    {
        public string ApplicationEndpointId { get; set; }

        public string UserId { get; set; }

        public string TerminalId { get; set; }

        public DateTime CreationDate { get; set; }

        public DateTime ExpirationDate { get; set; }
    }
}
