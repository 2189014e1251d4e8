/*
 * Bundles the OAuth authentication and the project ID for one remote client. It is built either
 * from a settings item's fields or from a translation profile. ToString gives the projectId= form
 * used in log messages.
 */
using Lanvodex.Api.Authentication;
using Lanvodex.Connector.Model;
using Lanvodex.Connector.Translation;
using Sitecore.Data.Items;

namespace Lanvodex.Connector.Remote.Model
{
    public class RemoteClient
    {
        /// <summary>
        /// Both constructors build the same authentication chain; only the source of the user
        /// identifier, secret, API URL and project ID differs.
        /// </summary>
        public RemoteClient(Item item)
        {
            var authClient = new AuthApiClient(item[ModuleConstants.UserIdentifierSetting], item[ModuleConstants.TokenSecretSetting]) 
            {
                ApiGatewayUrl = item[ModuleConstants.ApiUrlSetting] 
            };

            this.Auth = new OAuthAuthenticationStrategy(authClient);
            this.ProjectId = item[ModuleConstants.ProjectIdSetting];
        }

        public RemoteClient(TranslationProfile profile)
        {
            var authClient = new AuthApiClient(profile.UserIdentifier, profile.TokenSecret)
            {
                ApiGatewayUrl = profile.ApiUrl
            };

            this.Auth = new OAuthAuthenticationStrategy(authClient);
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
