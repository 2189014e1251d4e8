/*
 * Downloads finished translations for every entry currently in the queue's pushed state, using one
 * thread-pool work item per entry, and blocks until all of them are done. DownloadItemTranslation
 * skips entries below the completion threshold. For media entries it ensures a target-language
 * version before calling DownloadItem, and it returns that call's result. It returns false for
 * skipped or wrongly typed input, and null after a logged exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Amib.Threading;
using Sitecore.Data;
using Sitecore.Data.Managers;
using Sitecore.Diagnostics;
using Sitecore.StringExtensions;
using Lanvodex.Connector.Diagnostics;
using Lanvodex.Connector.Extensions;
using Lanvodex.Connector.Model;

namespace Lanvodex.Connector.Translation.Pipelines.ProcessQueue
{
  public class DownloadTranslation : IProcessQueueProcessor
  {
    public void Process(ProcessQueueContext args)
    {
      var queue = new TranslationQueue();
      var items = queue.GetPushedItems().ToList();
      var smartThreadPool = new SmartThreadPool();
      smartThreadPool.SetMaxThreads();
      var taskCompleted = new List<IWaitableResult>();

      LanvodexLogger.Log.Info("Start downloading translated items");

      foreach (var item in items)
      {
        taskCompleted.Add(smartThreadPool.QueueWorkItem(DownloadItemTranslation, item));
      }

      // WaitAll comes before Shutdown so no download is cut short, and the completion message is
      // logged only after every entry has finished.
      SmartThreadPool.WaitAll(taskCompleted.ToArray());
      smartThreadPool.Shutdown();

      LanvodexLogger.Log.Info("Completed downloading translated items");
    }

    private object DownloadItemTranslation(object o)
    {
      var item = o as QueuedItem;
      if (item == null)
      {
        return false;
      }

      try
      {
        if (item.PercentComplete < ModuleConstants.TranslationComplete)
        {
          return false;
        }

        // A zero word count is only logged; the download still goes ahead.
        if (item.WordCount == 0)
        {
          LanvodexLogger.Log.Info(string.Format("Received 0 words for uploaded file '{0}'", item.FileUri));
        }

        var downloader = new DownloadService(ModuleConstants.CallingContext.Schedule);
        // Media entries load the source-language item from the source database, and
        // EnsureVersionPresence is called with the target language before the download.
        if (item.MediaContent)
        {
          var sourceLanguage = LanguageManager.GetLanguage(item.SourceLanguage);
          var targetLanguage = LanguageManager.GetLanguage(item.TargetLanguage);

          var mediaItem = Database.GetDatabase(item.SourceDatabase).GetItem(item.ItemId, sourceLanguage);
          downloader.EnsureVersionPresence(mediaItem, targetLanguage);
        }

        return downloader.DownloadItem(item, true);
      }
      catch (Exception ex)
      {
        AuditTrail.LogError("Failed to download translation of '{0}'".FormatWith(item.FileUri));
        LanvodexLogger.Log.Error(string.Format("Error downloading translatio for item \"{0}\" ({1})", item.Path, item.ItemId), ex);
      }

      // Reached only after an exception, so callers see null rather than true or false.
      return null;
    }
  }
}
