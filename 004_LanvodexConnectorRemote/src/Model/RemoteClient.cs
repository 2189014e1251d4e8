using Lanvodex.Api.Authentication;
using Lanvodex.Connector.Model;
using Sitecore.Data.Items;

namespace Lanvodex.Connector.Remote.Model
{
    public class RemoteClient
    {
        public RemoteClient(Item item)
        {
            var authStrategy = new AuthApiClient(item["User Identifier"], item["Token Secret"]) 
            {
                ApiGatewayUrl = item["Api Url"] 
            };

            this.Auth = new OAuthAuthenticationStrategy(authStrategy);
            this.ProjectId = item["Project Id"];
        }

        public RemoteClient(TranslationProfile profile)
        {
            var authStrategy = new AuthApiClient(profile.UserIdentifier, profile.TokenSecret)
            {
                ApiGatewayUrl = profile.ApiUrl
            };

            this.Auth = new OAuthAuthenticationStrategy(authStrategy);
            this.ProjectId = profile.ProjectId;
        }

        public IAuthenticationStrategy Auth { get; set; }

        public string ProjectId { get; set; }

        public override string ToString()
        {
            return string.Format("projectId={0}", this.ProjectId);
        }
    }
}
