/*
 * Runs before upload. For each waiting queue entry it checks the source item, and when the
 * exporter reports nothing to translate it removes every entry with that file URI from the upload
 * context. It then marks the queue entry complete at 100 percent, pulls it, and ensures a
 * target-language version if the source item has any versions. Entries whose source item is
 * missing are logged and skipped. Any exception stops the remaining entries and is logged without
 * being rethrown.
 */
using Amib.Threading;
using Sitecore.Configuration;
using Sitecore.Data;
using Sitecore.Data.Items;
using Sitecore.Data.Managers;
using Sitecore.Globalization;
using Sitecore.Sites;
using System;
using System.Linq;
using Lanvodex.Connector.Diagnostics;
using Lanvodex.Connector.Extensions;
using Lanvodex.Connector.Model;
using Lanvodex.Connector.Translation.Pipelines.ProcessQueue;
using Lanvodex.Connector.Translation.Profile;
using Lanvodex.Connector.Transfer;

namespace Lanvodex.Connector.Translation.Pipelines.UploadTranslation
{
  public class FilterEmptyItems : IProcessQueueProcessor
  {
    private const int CompletePercentage = 100;

    public void Process(ProcessQueueContext args)
    {
      try
      {
        var queue = new TranslationQueue();
        foreach (var waitingItem in queue.GetWaitingItems().ToList())
        {
          var sourceLanguage = LanguageManager.GetLanguage(waitingItem.SourceLanguage);
          var targetLanguage = LanguageManager.GetLanguage(waitingItem.TargetLanguage);

          // The item lookup and the exporter check run under the shell site context.
          using (new SiteContextSwitcher(SiteContext.GetSite("shell")))
          {
            var item = Sitecore.Data.Database.GetDatabase(waitingItem.SourceDatabase).GetItem(waitingItem.ItemId, sourceLanguage);

            if (item == null)
            {
              LanvodexLogger.Log.Error(
                string.Format("XmlExporter: Cannot find source item by data from submission " +
                              "itemPath=\"{0}\", itemID=\"{1}\", sitecore sourceLanguage=\"{2}\", targetLanguage=\"{3}\", fileUri=\"{4}\"",
                  waitingItem.Path, waitingItem.ItemId, waitingItem.SourceLanguage, waitingItem.TargetLanguage, waitingItem.FileUri));
              continue;
            }

            var downloadService = new DownloadService(string.Empty);

            // Media entries are judged by MediaExporter and all others by XmlExporter, the same
            // choice UploadFiles.GetExporter makes.
            var exporter = waitingItem.MediaContent
              ? (ITranslationDataExporter) new MediaExporter(item)
              : new XmlExporter(item);
            if (!exporter.ShouldBeTranslated)
            {
              LanvodexLogger.Log.Debug(string.Format("Set item \"{0}\" ({1}) as completed because no content for translation", waitingItem.Path, waitingItem.ItemId));

              // Removing entries by FileUri stops UploadFiles, which reads args.QueuedItems, from
              // sending this file. The removal also covers entries for other target languages.
              args.QueuedItems.RemoveAll(x => x.FileUri == waitingItem.FileUri);

              // The completion is set before Pull, so the entry leaves the queue already recorded
              // as 100 percent done.
              queue.SetCompletion(waitingItem, CompletePercentage);
              queue.Pull(waitingItem);
              // A target version is ensured only when the source item has at least one version in
              // the source language.
              if (item.Versions.Count > 0)
              {
                downloadService.EnsureVersionPresence(item, targetLanguage); 
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        AuditTrail.LogError("Failed to filter empty items");
        LanvodexLogger.Log.Error("Failed to filter empty items", ex);
      }
    }
  }
}
