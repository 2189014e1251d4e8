/*
 * Finds queued translations whose file was published again in the Lanvodex project after the item
 * was last modified, and pushes those entries back onto the queue, which the log describes as
 * needing a new download. For each profile it reads the recently published files and maps each
 * file's locale to a Sitecore language. It then keeps the queue entries for that file and language
 * whose source language matches the profile. Errors are caught per file, so one failing file does
 * not stop the others, and again around the whole run, so Process never throws into the pipeline.
 */
using System;
using System.Linq;
using Lanvodex.Connector.Diagnostics;
using Lanvodex.Connector.Extensions;
using Lanvodex.Connector.Model;
using Lanvodex.Connector.Translation.Profile;

namespace Lanvodex.Connector.Translation.Pipelines.ProcessQueue
{
  public class CheckRetranslated : IProcessQueueProcessor
  {
    public void Process(ProcessQueueContext args)
    {
      LanvodexLogger.Log.Info("Start checking for retranslated items");

      try
      {
        Run();
      }
      catch (Exception ex)
      {
        LanvodexLogger.Log.Error("Error checking for items that need to be retranslated", ex);
      }

      LanvodexLogger.Log.Info("Completed checking for retranslated items");
    }

    private void Run()
    {
      var queue = new TranslationQueue();

      var profileService = new ProfileService();
      var profiles = profileService.GetAllProfiles();
      foreach (var profile in profiles)
      {
        var publishedFiles = profile.GetPublishedFilesClient().GetRecentlyPublished();
        LanvodexLogger.Log.Debug(string.Format("Check {0} recently published files for projectId={1}, Profile=\"{2}\"",
          publishedFiles.Count, profile.ProjectId, profile.Name));

        foreach (var publishedFile in publishedFiles)
        {
          try
          {
            var sitecoreLanguage = profile.GetSitecoreLanguage(publishedFile.localeId);
            // ToList reads the queue once before filtering. An entry qualifies only when
            // LastModified is strictly earlier than publishDate: modified at 10:00 and published
            // at 10:05 is re-pushed, while modified at 10:05 is not.
            var grouped = queue.GetAllItems(publishedFile.fileUri, sitecoreLanguage).ToList()
              .Where(item => item.SourceLanguage == profile.SourceLanguage)
              .Where(item => item.LastModified < publishedFile.publishDate);

            foreach (var item in grouped)
            {
              LanvodexLogger.Log.Info(
                string.Format(
                  "Item should be downloaded again because published date was changed. The new publishDate=\"{0}\", fileUri=\"{1}\" ({2}), sitecore targetLanguage=\"{3}\", Profile=\"{4}\"",
                  publishedFile.publishDate, item.FileUri, item.ItemId, item.TargetLanguage, profile.Name));
              // Push runs once per matching entry, so each target language of the file is
              // re-queued separately.
              queue.Push(item);
            }
          }
          catch (Exception ex)
          {
            LanvodexLogger.Log.Error(
              String.Format(
                "Failed to complete checking recently published fileUri=\"{0}\", smarling locale={1}, projectId ={2}, Profile=\"{3}\"",
                publishedFile.fileUri, publishedFile.localeId, profile.ProjectId, profile.Name), ex);
          }
        }
      }
    }
  }
}
