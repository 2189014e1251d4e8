/*
 * Receives translation callbacks over HTTP. The page checks the callback token, reads fileUri and
 * locale from the query string, and hands both to CallbackProcessor when neither is empty. A
 * rejected token, missing values and processing exceptions all end with status 200, so failures
 * show up only in the log.
 */
using Sitecore;
using System;
using System.Web;
using Lanvodex.Connector.Callback;
using Lanvodex.Connector.Diagnostics;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Lanvodex.Connector.Security;
using Lanvodex.Connector.Translation;

namespace Lanvodex.Connector.Shell
{
    public partial class CallbackHandler : System.Web.UI.Page
    {
        private const string FileUriQueryString = "fileUri";
        private const string LocaleQueryString = "locale";
        protected HtmlForm form1;

        protected void Page_Load(object sender, EventArgs e)
        {
            var tokenService = new TokenService();
            // Cross-page postbacks return before the token check and without processing anything.
            if (Page.IsCrossPagePostBack)
            {
                return;
            }

            // Request's combined indexer can take the token from the query string, form, cookies
            // or server variables. A rejected token returns 200 here and logs nothing.
            if (!tokenService.ValidateToken(Request[ModuleConstants.CallbackTokenParameter]))
            {
                Response.StatusCode = 200;
                return;
            }
            
            // Unlike the token, these two values are read from the query string only.
            var fileUri = HttpContext.Current.Request.QueryString[FileUriQueryString];
            var locale = HttpContext.Current.Request.QueryString[LocaleQueryString];

            LanvodexLogger.Log.Info($"Callback: started processing request, fileUri=\"{fileUri}\", smarling locale={locale}");

            try
            {
                // When a value is missing, ValidateParameters has already logged it, so the code
                // skips processing and still sends the 200 below.
                if (ValidateParameters(fileUri, locale))
                {
                    var callbackProcessor = new CallbackProcessor();
                    callbackProcessor.ProcessRequest(fileUri, locale);
                }
            }
            catch (Exception ex)
            {
                // Processing exceptions are logged and swallowed, so the caller still gets 200.
                LanvodexLogger.Log.Error($"Callback: Error during processing callback, fileUri=\"{fileUri}\", smarling locale={locale}", ex);
            }

            Response.StatusCode = 200;
            LanvodexLogger.Log.Info($"Callback: successfully processed, fileUri=\"{fileUri}\", smarling locale={locale}");
        }

        /// <summary>
        /// Returns false and logs an error when either value is null or empty. Whitespace-only
        /// values pass.
        /// </summary>
        public static bool ValidateParameters(string fileUri, string locale)
        {
            if (string.IsNullOrEmpty(fileUri) || string.IsNullOrEmpty(locale))
            {
                LanvodexLogger.Log.Error($"Callback parameters missing, fileUri=\"{fileUri}\", smarling locale={locale}");
                return false;
            }

            return true;
        }
    }
}
