// Stand-in for the product maker's API client authentication (only the members the connector calls).
using System;

namespace Lanvodex.Api.Authentication
{
    public interface IAuthenticationStrategy
    {
        string GetToken();
    }

    public class AuthApiClient : ApiClientBase
    {
        private readonly string userIdentifier;
        private readonly string userSecret;

        public AuthApiClient(string userIdentifier, string userSecret)
        {
            this.userIdentifier = userIdentifier;
            this.userSecret = userSecret;
        }

        public AuthToken Authenticate()
        {
            return Call<AuthToken>("POST", "/auth/authenticate", new { userIdentifier, userSecret });
        }
    }

    public class AuthToken
    {
        public string accessToken { get; set; }
        public int expiresIn { get; set; }
    }

    public class OAuthAuthenticationStrategy : IAuthenticationStrategy
    {
        private readonly AuthApiClient authClient;
        private readonly object sync = new object();
        private string token;
        private DateTime expires;

        public OAuthAuthenticationStrategy(AuthApiClient authClient)
        {
            this.authClient = authClient;
        }

        public string ApiGatewayUrl
        {
            get { return authClient.ApiGatewayUrl; }
        }

        public string GetToken()
        {
            lock (sync)
            {
                if (token == null || DateTime.UtcNow >= expires)
                {
                    var answer = authClient.Authenticate();
                    token = answer.accessToken;
                    expires = DateTime.UtcNow.AddSeconds(answer.expiresIn);
                }
                return token;
            }
        }
    }
}
