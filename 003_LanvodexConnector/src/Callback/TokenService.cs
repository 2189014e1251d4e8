/*
 * Provides and checks the shared secret for callbacks. A configured setting takes precedence;
 * otherwise a token field on the callback item in master is used, generated as a new GUID and
 * stored the first time it is read empty.
 */
using Sitecore.Configuration;
using Sitecore.Data;
using Sitecore.SecurityModel;
using Lanvodex.Connector.Translation;

namespace Lanvodex.Connector.Callback
{
    public class TokenService
    {
        /// <summary>
        /// Null or empty input is rejected outright. Otherwise the token must equal the current
        /// callback token exactly, so if the callback item is missing no non-empty token passes.
        /// </summary>
        public bool ValidateToken(string token)
        {
            if (string.IsNullOrEmpty(token))
                return false;

            var database = Database.GetDatabase("master");
            var callbackToken = GetCallbackToken(database);
            return token == callbackToken;
        }

        public string GetCallbackToken(Database database)
        {
            // Optionally support a Sitecore Config setting
            string tokenFromConfig = Settings.GetSetting("Lanvodex.CallbackToken");
            if(!string.IsNullOrEmpty(tokenFromConfig))
            {
                return tokenFromConfig;
            }

            var item = database.GetItem(ModuleConstants.CallbackItemID);
            if (item == null)
                return string.Empty;

            var token = item[ModuleConstants.CallbackTokenSetting];
            if (string.IsNullOrEmpty(token))
            {
                token = System.Guid.NewGuid().ToString();
                // The write runs with security disabled so storing the generated token does not
                // depend on the current user's rights.
                using (new SecurityDisabler())
                {
                    item.Editing.BeginEdit();
                    item[ModuleConstants.CallbackTokenSetting] = token;
                    item.Editing.EndEdit();
                }
            }

            return token;
        }
    }
}
