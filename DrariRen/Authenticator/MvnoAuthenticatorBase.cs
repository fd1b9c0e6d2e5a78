/*
 * Shared base for provider authenticators: stores the user name and password given at
 * construction, leaves the token URL for subclasses to set, and passes an empty token to
 * RestSharp's base.
 */
using System.Threading.Tasks;
using RestSharp;
using RestSharp.Authenticators;

namespace DrariRen.Authenticator
{
    public abstract class MvnoAuthenticatorBase : AuthenticatorBase
    {
        protected string _authenticationUrl;

        protected readonly string _password;
        protected readonly string _userName;

        protected MvnoAuthenticatorBase(string userName, string password) : base("")
        {
            _userName = userName;
            _password = password;
        }

        protected abstract override ValueTask<Parameter> GetAuthenticationParameter(string accessToken);
    }
}
