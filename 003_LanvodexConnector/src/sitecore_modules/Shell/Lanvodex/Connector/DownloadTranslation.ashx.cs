/*
 * Downloads translations for the queue entries listed in the items query value, using a
 * DownloadService set up for the dashboard context. Nothing is downloaded unless SecurityManager
 * grants access.
 */
using System.Web;
using Lanvodex.Connector.Model;
using Lanvodex.Connector.Security;
using Lanvodex.Connector.Translation;

namespace Lanvodex.Connector.sitecore_modules.Shell.Lanvodex.Connector
{
    public class DownloadTranslation : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            if (SecurityManager.AccessAllowed())
            {
                var items = HttpContext.Current.Request.QueryString["items"];
                DownloadService downloadService = new DownloadService(ModuleConstants.CallingContext.Dashboard);
                TranslationQueue queue  = new TranslationQueue();
                
                ProcessDownload(items, queue, downloadService);
            }
        }

        /// <summary>
        /// Splits items on commas, drops empty parts, and ignores any part that is not an integer.
        /// Each remaining id is fetched from the queue and downloaded in turn, always with false as
        /// the second argument. Example: "12,,x,40" downloads entries 12 and 40.
        /// </summary>
        public static void ProcessDownload(string items, TranslationQueue queue, DownloadService downloadService)
        {
            if (string.IsNullOrEmpty(items))
            {
                return;
            }

            foreach (var itemString in items.Split(new[]{','}, System.StringSplitOptions.RemoveEmptyEntries))
            {
                if (int.TryParse(itemString, out int itemId))
                {
                    var item = queue.Get(itemId);
                    downloadService.DownloadItem(item, false);
                }
            }
        }

        public bool IsReusable => false;
    }
}
