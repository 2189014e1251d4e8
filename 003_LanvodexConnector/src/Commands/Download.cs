/*
 * Lets an editor pull a translation manually for the first selected item and a target language
 * passed as a command parameter. It resolves the item's profile and reads the queue entries for
 * the item, the profile's source language and the target. It downloads the newest non-media entry
 * and, if present, the newest media entry, both as not complete. The editor then sees the item
 * reloaded and an alert whose outcome depends only on the non-media download.
 */
using System.Linq;
using Sitecore.Data;
using Sitecore.Data.Items;
using Sitecore.Data.Managers;
using Sitecore.Diagnostics;
using Sitecore.Shell.Framework.Commands;
using Sitecore.Web.UI.Sheer;
using Lanvodex.Connector.Diagnostics;
using Lanvodex.Connector.Model;
using Lanvodex.Connector.Translation;
using Lanvodex.Connector.Translation.Profile;

namespace Lanvodex.Connector.Commands
{
    public class Download : Command
    {
        private const string SelectedLanguageParameter = "language";

        public override void Execute(CommandContext context)
        {
            if (!context.Items.Any())
                return;

            var targetLanguage = context.Parameters[SelectedLanguageParameter];
            var item = context.Items.First();
            var queue = new TranslationQueue();
            var profile = new ProfileService().GetProfile(item);

            if (profile == null)
                return;

            var queuedItems = queue.GetAllItems(item.ID, profile.SourceLanguage, targetLanguage).ToList();

            if (!queuedItems.Any())
                return;
            

            var downloadService = new DownloadService(ModuleConstants.CallingContext.Command);
            // Ordering by Created descending makes a resubmitted item download its latest
            // submission rather than an older one.
            var queueItemForDownload = queuedItems.OrderByDescending(x => x.Created).First(x => !x.MediaContent);
            LanvodexLogger.Log.Info(string.Format("User requested download of itemPath=\"{0}\", itemID=\"{1}\", sitecore targetLanguage=\"{2}\", Profile=\"{3}\"", queueItemForDownload.Path, queueItemForDownload.ItemId, queueItemForDownload.TargetLanguage, profile.Name));
            var result = downloadService.DownloadItem(queueItemForDownload, false);

            // The media download result is not reported, so a failure there does not change the
            // alert.
            var mediaItem = queuedItems.OrderByDescending(x => x.Created).FirstOrDefault(x => x.MediaContent);
            if (mediaItem != null)
            {
                downloadService.DownloadItem(mediaItem, false);
            }

            // Reloads the item so the version written by the download is shown in the editor.
            Sitecore.Context.ClientPage.SendMessage(this, "item:load(id=" + item.ID + ")");

            var lang = LanguageManager.GetLanguage(targetLanguage);
            if (result)
            {
                SheerResponse.Alert(Sitecore.Globalization.Translate.Text("Translation for language {0} was downloaded and new version is created", lang.CultureInfo.DisplayName));
            }
            else
            {
                SheerResponse.Alert(Sitecore.Globalization.Translate.Text("Something went wrong. Translation for language {0} could not be downloaded", lang.CultureInfo.DisplayName));
                LanvodexLogger.Log.Warn(string.Format("Something went wrong. Translation for item \"{0}\", itemID=\"{1}\" in targetLanguage=\"{2}\" could not be downloaded. Possible reason is that the item is locked, set DEBUG log level to see the details.", item.Paths.FullPath, queueItemForDownload.ItemId, queueItemForDownload.TargetLanguage));
            }
        }
    }
}
