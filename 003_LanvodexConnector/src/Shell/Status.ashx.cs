/*
 * Answers a status query for one item and target language with a small JSON object holding percent
 * complete and authorized word count. It resolves the item in the master database and finds its
 * translation profile. It then picks the newest non-media queue entry for the profile's source
 * language and the requested target language, and asks StatusManager for the remote status. A
 * missing parameter, item, profile or entry returns without writing a body. Exceptions are logged
 * and also leave the body empty.
 */
using Lanvodex.Connector.Diagnostics;
using Lanvodex.Connector.Model;
using Lanvodex.Connector.Translation.Profile;
using Lanvodex.Connector.Translation.Status;
using Sitecore.Configuration;
using System;
using System.Linq;
using System.Web;

namespace Lanvodex.Connector.Shell
{
    public class Status : IHttpHandler
    {
        private const string ItemIdParameter = "itemId";
        private const string TargetLanguageParameter = "targetLanguage";
        /// <summary>
        /// Doubled braces are literal braces in string.Format. With values 75 and 1200, the result
        /// is {"complete": 75, "wordCount": 1200}.
        /// </summary>
        private const string ResponseFormatString = "{{\"complete\": {0}, \"wordCount\": {1}}}";
        private const string JsonContentType = "application/json";

        public void ProcessRequest(HttpContext context)
        {
            try
            {
                GetTranslationStatus(context);
            }
            catch (Exception ex)
            {
                // The item id is read again from the current request so the log names the failing
                // item. No error body is written.
                LanvodexLogger.Log.Error($"Status.ashx failed to get status for item {HttpContext.Current.Request[ItemIdParameter]}\r\n{ex}");
            }
        }

        private static void GetTranslationStatus(HttpContext context)
        {
            var queue = new TranslationQueue();
            // A missing or unparsable itemId ends the request here, before any database lookup.
            if (!Sitecore.Data.ID.TryParse(HttpContext.Current.Request[ItemIdParameter], out Sitecore.Data.ID id))
            {
                return;
            }

            var item = Factory.GetDatabase("master").GetItem(id);
            if (item == null)
            {
                return;
            }

            var targetLanguage = HttpContext.Current.Request[TargetLanguageParameter];
            if (string.IsNullOrEmpty(targetLanguage))
            {
                return;
            }

            var profile = new ProfileService().GetProfile(item);
            if (profile == null)
            {
                return;
            }

            // Queue entries are narrowed to this item, the profile's source language and the
            // requested target language.
            var queueItemsForLanguage = queue.GetAllItems(id, profile.SourceLanguage, targetLanguage).ToList();
            // Only non-media entries count. If every matching entry is media content, or none
            // match, nothing is reported.
            if (!queueItemsForLanguage.Any(x => x.MediaContent == false))
            {
                return;
            }

            // With several non-media entries, the one with the latest Created value is queried.
            var queueItem = queueItemsForLanguage.OrderByDescending(x => x.Created)
                .First(x => x.MediaContent == false);

            var manager = new StatusManager();
            var response = manager.QueryStatus(queueItem, profile);
            var responseString = string.Format(ResponseFormatString, manager.GetPercentComplete(response), response.authorizedWordCount);
            context.Response.ContentType = JsonContentType;
            context.Response.Write(responseString);
        }

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
