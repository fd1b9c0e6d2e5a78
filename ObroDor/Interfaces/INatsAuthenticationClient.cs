/*
 * A contract that exchanges a username, password and public user key for a base64 JWT.
 */
namespace ObroDor.Interfaces
{
    public interface INatsAuthenticationClient
    {
        string GetBase64Jwt(string username, string password, string publicUserKey);
    }
}
