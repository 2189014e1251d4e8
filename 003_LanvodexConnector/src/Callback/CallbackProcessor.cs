/*
 * Handles a completion callback for an uploaded file. It finds the queued non-media submissions
 * for the file URI and resolves their source item and translation profile. It then maps the
 * callback locale to a Sitecore language through that profile, asks the status manager for fresh
 * progress, and downloads the first matching queue entry. That entry is flagged as complete only
 * when progress equals the module's completion value. Each early exit logs a warning, except a
 * missing profile, which returns silently.
 */
using System.Linq;
using Sitecore.Data;
using Sitecore.Data.Items;
using Sitecore.Globalization;
using Sitecore.SecurityModel;
using Lanvodex.Connector.Diagnostics;
using Lanvodex.Connector.Model;
using Lanvodex.Connector.Translation;
using Lanvodex.Connector.Translation.Profile;
using Lanvodex.Connector.Translation.Status;

namespace Lanvodex.Connector.Callback
{
    public class CallbackProcessor
    {
        private readonly TranslationQueue _queue;
        private readonly DownloadService _downloadService;
        private readonly ProfileService _profileService;
        private readonly StatusManager _statusManager;
        private readonly Database _db;

        /// <summary>
        /// Builds its own collaborators against the master database, with the download service
        /// tagged as running in the callback context.
        /// </summary>
        public CallbackProcessor()
        {
            this._queue = new TranslationQueue();
            this._downloadService = new DownloadService(ModuleConstants.CallingContext.Callback);
            this._profileService = new ProfileService();
            this._statusManager = new StatusManager();
            this._db = Database.GetDatabase("master");
        }

        public CallbackProcessor(
            TranslationQueue queue,
            DownloadService downloadService,
            ProfileService profileService,
            StatusManager statusManager,
            Database db)
        {
            _queue = queue;
            _downloadService = downloadService;
            _profileService = profileService;
            _statusManager = statusManager;
            _db = db;
        }

        /// <summary>
        /// Two queue lookups are needed. The first, by file URI alone, only locates the source item
        /// so the profile can be found. The second, by file URI and the Sitecore language the
        /// profile maps the locale to, picks the entry to download. For example, with three entries
        /// for one file in two languages, the first lookup yields all three and the second keeps
        /// only those of the mapped language.
        /// </summary>
        public void ProcessRequest(string fileUri, string locale)
        {
            var queuedItems = _queue.GetAllItems(fileUri).Where(x => !x.MediaContent).ToList();

            if (!queuedItems.Any())
            {
                LanvodexLogger.Log.Warn($"Cannot find any submissions with fileUri=\"{fileUri}\"");
                return;
            }
            Item item;
            using (new SecurityDisabler())
            {
                item = _db.GetItem(queuedItems.First().ItemId, Language.Parse(queuedItems.First().SourceLanguage));
            }

            if (item == null)
            {
                LanvodexLogger.Log.Warn($"Cannot get item from DB by itemID=\"{queuedItems.First().ItemId}\" and sitecore language=\"{Language.Parse(queuedItems.First().SourceLanguage)}\"");
                return;
            }

            var profile = _profileService.GetProfile(item);
            if (profile == null)
                return;

            var sitecoreLanguage = profile.GetSitecoreLanguage(locale);

            queuedItems = _queue.GetAllItems(fileUri, sitecoreLanguage).Where(x => !x.MediaContent).ToList();

            if (!queuedItems.Any())
            {
                LanvodexLogger.Log.Warn($"Nothing to process for fileUri=\"{fileUri}\", lanvodex language={locale}");
                return;
            }
            var queuedItem = queuedItems.First();
            // Caching is turned off before the query so the completion flag reflects current
            // progress rather than a stored status.
            _statusManager.DisableCaching();
            var status = _statusManager.QueryStatus(queuedItem, profile);
            bool completed = _statusManager.GetPercentComplete(status) == ModuleConstants.TranslationComplete;
            _downloadService.DownloadItem(queuedItem, completed);
        }
    }
}
