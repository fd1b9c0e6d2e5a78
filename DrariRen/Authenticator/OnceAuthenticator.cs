/*
 * Gets a bearer token from the configured authentication URL and attaches it to each outgoing
 * request. The constructor reads that URL from configuration. On each authentication, the cached
 * token is reused until its expiry time passes. After that, a new one is fetched with a blocking
 * POST that uses HTTP Basic credentials and a client-credentials grant.
 */
using System;
using System.Threading.Tasks;
using PrirerenStd.Configuration;
using PrirerenStd.Serialization.Json;
using DrariRen.Configuration;
using DrariRen.Model;
using RestSharp;
using RestSharp.Authenticators;

namespace DrariRen.Authenticator
{
    public class OnceAuthenticator : MvnoAuthenticatorBase
    {
        private AuthenticationRequestResult _token;

        private const string _prefixString = "Bearer ";
        
        private readonly JsonSerializer<AuthenticationRequestResult> _authenticationResultSerializer = new JsonSerializer<AuthenticationRequestResult>();

        public OnceAuthenticator(string userName, string password) : base(userName, password)
        {
            MvnoConfiguration mvnoConfig = ConfigurationProvider.Instance.GetConfiguration<MvnoConfiguration>();
            _authenticationUrl = mvnoConfig.MvnoAuthenticationUrl;
        }

        private Task<AuthenticationRequestResult> GetToken()
        {
            // With no URL, no request is made and the token stays null.
            if(_authenticationUrl == null)
                return Task.FromResult<AuthenticationRequestResult>(null);

            using RestClient client = new RestClient(_authenticationUrl);
            client.Authenticator = new HttpBasicAuthenticator(_userName, _password);
            RestRequest request = new RestRequest().AddParameter("grant_type", "client_credentials");

            // The call blocks until the POST completes, so the returned task is already finished.
            // A new client is built for every fetch.
            RestResponse response = client.PostAsync(request).Result;
            return Task.FromResult(_authenticationResultSerializer.FromJsonString(response.Content));
        }
        
        /// <summary>
        /// The accessToken argument is the empty string from the base constructor and is not used.
        /// </summary>
        protected override async ValueTask<Parameter> GetAuthenticationParameter(string accessToken)
        {
            // A null token is fetched again on every call.
            if(_token == null || _token?.ExpiryDateTime < DateTime.UtcNow)
                _token = await GetToken();
            
            // If the token is null, concatenating a null key yields just the prefix followed by
            // nothing.
            return new HeaderParameter("Authorization", _prefixString + _token?.Key);
        }
    }
}
