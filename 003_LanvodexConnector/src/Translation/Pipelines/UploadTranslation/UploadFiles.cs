/*
 * Uploads queued items to Lanvodex as one batch. Process collects the queue records for each
 * queued file URI, limited to the requested target locales, and creates a batch for the
 * translation job. It then uploads one file per group in parallel and executes the batch once all
 * uploads are done. Each upload runs in the shell site context, looks up the item's profile, and
 * rejects the group if any target language has no locale mapping. Otherwise it exports the item,
 * uploads it with all the group's Lanvodex locales, writes an audit record, and re-pushes every
 * record with the item's revision. The job and batch fields are set by Process before any upload
 * is queued and are read by the worker threads.
 */
using Amib.Threading;
using Lanvodex.Api.Batch;
using Lanvodex.Api.Model;
using Sitecore.Data;
using Sitecore.Data.Items;
using Sitecore.Data.Managers;
using Sitecore.Globalization;
using Sitecore.StringExtensions;
using System;
using System.Collections.Generic;
using System.Linq;
using Sitecore.Sites;
using Lanvodex.Connector.Diagnostics;
using Lanvodex.Connector.Extensions;
using Lanvodex.Connector.Model;
using Lanvodex.Connector.Translation.Pipelines.ProcessQueue;
using Lanvodex.Connector.Translation.Profile;
using Lanvodex.Connector.Transfer;

namespace Lanvodex.Connector.Translation.Pipelines.UploadTranslation
{
  public class UploadFiles : IProcessQueueProcessor
  {
    /// <summary>
    /// Set from the new batch before uploads are queued; every upload attaches its file to this
    /// batch.
    /// </summary>
    private string BatchUid;
    /// <summary>
    /// Replaced by args.TargetLocales in Process; it filters the queue records and appears in the
    /// upload log.
    /// </summary>
    internal IEnumerable<string> TargetLocales = new List<string>();

    private const string LocalesSeparator = ",";

    private string TranslationJobUid;
    private string TranslationJobName;
    private bool translationJobAuthorized;

    public void Process(ProcessQueueContext args)
    {
      // With nothing queued, no batch is created or executed.
      if (args.QueuedItems == null || !args.QueuedItems.Any())
      {
        return;
      }

      TranslationJobUid = args.TranslationJobUid;
      TranslationJobName = args.JobName;
      translationJobAuthorized = args.AuthorizeJob;

      TargetLocales = args.TargetLocales;

      LanvodexLogger.Log.Debug(string.Format("{0} items were queued for upload", args.QueuedItems.Count));

      var queue = new TranslationQueue();
      var queuedItems = new List<QueuedItem>();
      foreach (var queuedItem in args.QueuedItems)
      {
        // Get returns every record for the file URI, so one queued entry can add several records;
        // a null result adds nothing.
        var grouped = queue.Get(queuedItem.FileUri);
        if (grouped != null)
        {
          // Only records whose Sitecore target language appears in TargetLocales are uploaded.
          grouped = grouped.Where(x => TargetLocales.Contains(x.TargetLanguage));
          queuedItems.AddRange(grouped);
        }
      }

      var smartThreadPool = new SmartThreadPool();
      smartThreadPool.SetMaxThreads();
      var taskCompleted = new Dictionary<string, IWaitableResult>();
      var uploader = args.Profile.GetUploader();
      // The batch is created first so each upload can reference BatchUid, and it is executed only
      // after all uploads finish.
      var batch = uploader.Create(new CreateBatch
      {
        authorize = args.AuthorizeJob,
        translationJobUid = args.TranslationJobUid
      });
      BatchUid = batch.batchUid;
      LanvodexLogger.Log.Debug(string.Format("Created batchUid={0}, translationJobUid={1}, authorize={2}", BatchUid, args.TranslationJobUid, args.AuthorizeJob));
      // The key joins file URI, item id, source language and media flag. Records for the same file
      // in de-DE and fr-FR share a key and become one upload carrying both locales.
      var groupedItems = queuedItems
        .GroupBy(x => x.FileUri + x.ItemId + x.SourceLanguage + x.MediaContent)
        .ToList();
      LanvodexLogger.Log.Debug(string.Format("{0} files (from DB) will be uploaded", groupedItems.Count()));
      foreach (var items in groupedItems)
      {
        var item = items.OrderByDescending(x => x.Created).First();
        // taskCompleted is keyed by FileUri, so two groups with the same URI but a different item,
        // source language or media flag make Dictionary.Add throw.
        taskCompleted.Add(item.FileUri, smartThreadPool.QueueWorkItem(UploadFileInContext, items));
      }
      // Waits for every upload, whether it returned true or false, before the batch is executed.
      SmartThreadPool.WaitAll(taskCompleted.Values.ToArray<IWaitableResult>());
      smartThreadPool.Shutdown();

      // This counts the queued groups, not the successful uploads.
      LanvodexLogger.Log.Debug(string.Format("{0} files were uploaded", taskCompleted.Count));

      uploader.Execute(batch.batchUid);
      LanvodexLogger.Log.Debug(string.Format("Executed batchUid={0}", BatchUid));
    }

    public object UploadFileInContext(object o)
    {
      using (new SiteContextSwitcher(SiteContext.GetSite("shell")))
      {
        return UploadFile(o);
      } 
    }

    public object UploadFile(object o)
    {
      // Expects a group built by Process; any other object, or an empty group, returns false.
      var items = o as IGrouping<string, QueuedItem>;
      if (items == null || !items.Any())
      {
        return false;
      }

      // The newest record by Created supplies the file URI, item id, source language and database
      // for the whole group.
      var latestItem = items.OrderByDescending(x => x.Created).First();

      try
      {
        AuditTrail.LogInfo("Preparing fileUri=\"{0}\" for uploading".FormatWith(latestItem.FileUri));
        var sourceLanguage = LanguageManager.GetLanguage(latestItem.SourceLanguage);

        var item = GetDatabase(latestItem).GetItem(ID.Parse(latestItem.ItemId), sourceLanguage);

        var profile = GetProfile(item);
        if (profile == null)
        {
          return false;
        }

        // Every target language must map to a Lanvodex locale. One unmapped language rejects the
        // whole group, so nothing is uploaded or pushed for it.
        foreach (var targetLanguage in items.Select(x => x.TargetLanguage))
        {
          if (!profile.SupportsLocale(targetLanguage))
          {
            LanvodexLogger.Log.Error(string.Format(
              "Error uploading item itemPath=\"{0}\", itemID=\"{1}\", Profile=\"{2}\" does not contain locale mapping for target language=\"{3}\"",
              item.Paths.FullPath, latestItem.ItemId, profile.Name, targetLanguage));

            return false;
          }
        }

        return ProcessUpload(item, profile, latestItem, items);
      }
      catch (Exception ex)
      {
        AuditTrail.LogError("Failed to upload \"{0}\"".FormatWith(latestItem.FileUri));
        LanvodexLogger.Log.Error(
          string.Format("Error uploading item itemPath=\"{0}\", itemID=\"{1}\"", latestItem.Path, latestItem.ItemId), ex);
      }

      // False is also returned after a logged exception, such as a malformed item id that ID.Parse
      // rejects.
      return false;
    }

    public bool ProcessUpload(Item item, TranslationProfile profile, QueuedItem latestItem, IGrouping<string, QueuedItem> groupedItems)
    {
      // The revision always comes from a profile-aware XmlExporter, even for media entries, and is
      // stamped on every record pushed below.
      var exporter = new XmlExporter(item, profile);
      var revision = exporter.GetRevision();

      LanvodexLogger.Log.Debug(string.Format(
        "Uploading item itemPath=\"{0}\", itemID=\"{1}\", sitecore locales=\"{2}\", Profile=\"{3}\"",
        item.Paths.FullPath, latestItem.ItemId, string.Join(LocalesSeparator, TargetLocales), profile.Name));

      var translator = GetTranslator(latestItem, profile);
      var dataExporter = GetExporter(latestItem, item);

      // An empty export returns false without uploading or pushing, so the records' queue state is
      // left untouched.
      if (!dataExporter.ShouldBeTranslated)
      {
        LanvodexLogger.Log.Info(string.Format(
            "Item itemPath=\"{0}\", itemID=\"{1}\" will not be uploaded because no content for translation",
            item.Paths.FullPath, latestItem.ItemId));

        AuditTrail.LogInfo("\"{0}\" will not be sent because no content for translation".FormatWith(latestItem.FileUri));

        return false;
      }

      var data = dataExporter.Export();

      // Sitecore languages are mapped to Lanvodex locales and de-duplicated, so two records that
      // map to the same locale send it only once; the list is then joined with commas.
      var locales = groupedItems
        .Select(x => x.TargetLanguage)
        .Select(x => profile.GetLanvodexLocale(x))
        .Distinct();

      var targetLocales = string.Join(LocalesSeparator, locales);

      AuditTrail.LogInfo("Uploading \"{0}\" to Lanvodex".FormatWith(latestItem.FileUri));

      // BatchUid attaches this file to the batch created in Process, which runs the batch after
      // all uploads.
      translator.UploadFile(data, latestItem.FileUri, dataExporter.FileFormat, targetLocales, true, BatchUid);

      profile.GetAuditTrail().LogUpload(item, latestItem, profile, TranslationJobUid, TranslationJobName, translationJobAuthorized, BatchUid, locales); 

      var queue = GetQueue();
      // Each record in the group gets the revision read before the export and is pushed to the
      // queue.
      foreach (var itemToTranslateLocale in groupedItems)
      {
        itemToTranslateLocale.Revision = revision;
        queue.Push(itemToTranslateLocale);
      }

      LanvodexLogger.Log.Info(string.Format(
        "Item itemPath=\"{0}\" pushed to Lanvodex fileUri=\"{1}\", format={2}, lanvodex locales=\"{3}\", Profile=\"{4}\"",
        item.Paths.FullPath, latestItem.FileUri, dataExporter.FileFormat, targetLocales, profile.Name));

      return true;
    }

    /// <summary>
    /// The virtual factory methods let a subclass replace the queue, exporter, profile lookup,
    /// database and uploader.
    /// </summary>
    public virtual TranslationQueue GetQueue()
    {
      return new TranslationQueue();
    }

    public virtual ITranslationDataExporter GetExporter(QueuedItem latestItem, Item item)
    {
      return latestItem.MediaContent
        ? (ITranslationDataExporter) new MediaExporter(item)
        : new XmlExporter(item);
    }

    public virtual TranslationProfile GetProfile(Item item)
    {
      return new ProfileService().GetProfile(item);
    }

    public virtual Database GetDatabase(QueuedItem latestItem)
    {
      return Sitecore.Data.Database.GetDatabase(latestItem.SourceDatabase);
    }

    /// <summary>
    /// Media entries upload through the profile's media uploader and the others through the regular
    /// uploader, while Process always creates the batch with GetUploader.
    /// </summary>
    public virtual BatchApiClient GetTranslator(QueuedItem latestItem, TranslationProfile profile)
    {
      return latestItem.MediaContent ? profile.GetMediaUploader() : profile.GetUploader();
    }
  }
}
