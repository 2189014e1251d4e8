/*
 * Keeps the translation queue rows in the TranslationQueue table through PetaPoco, one row per
 * item, source language, target language and content kind. QueueItem creates or revives rows in
 * Waiting status. The state methods move a row through Pushed, Pulled, Failed or Deleted with
 * UPDATE statements keyed by Id. Deleted rows stay in the table: the GetAllItems overloads hide
 * them, while Get and GetAllItemsIncludingDeleted return them, so QueueItem can reuse their file
 * URIs. FindItems builds a filtered, sorted and paged query for a data table view.
 */
namespace Lanvodex.Connector.Model
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Text.RegularExpressions;
  using Api.Model;
  using PetaPoco;
  using Sitecore.Data;
  using Sitecore.Data.Items;
  using Translation.Profile;
  using Transfer;
  using Translation;

  public class TranslationQueue : IDisposable
  {
    private const string SelectFromTranslationQueue = "SELECT * FROM TranslationQueue";

    private const string SelectSubmitters = "SELECT DISTINCT [SubmittedBy] FROM TranslationQueue";

    private const string GetItemQuery = "SELECT * FROM TranslationQueue WHERE Id=@0";

    private const string GetItemByFileUriQuery = "SELECT * FROM TranslationQueue WHERE FileUri=@0";

    private const string WaitItemQuery = "SET Status='Waiting', Revision=@0, LastError='' WHERE Id=@1";

    private const string PushItemQuery = "SET Status='Pushed', Submitted=@0 WHERE Id=@1";

    private const string PullItemQuery = "SET Status='Pulled', Applied=@0 WHERE Id=@1";

    private const string ApplyTranslationQuery = "SET Applied=@0 WHERE Id=@1";

    private const string DeleteItemQuery = "SET Status='Deleted' WHERE Id=@0";

    private const string FailItemQuery = "SET Status='Failed', LastError=@0 WHERE Id=@1";

    private const string SetLastModifiedQuery = "SET LastModified=@0 WHERE Id=@1";

    private const string LockUnlockItemQuery = "SET Locked=@0 WHERE Id=@1";

    private const string SetWordCountQuery = "SET WordCount=@0 WHERE Id=@1";

    private const string SetPercentCompleteQuery = "SET PercentComplete=@0 WHERE Id=@1";

    /// <summary>
    /// Unlike DeleteItemQuery, which only marks one row Deleted, this removes every row of the
    /// table.
    /// </summary>
    private const string CleanUpQuery = "DELETE FROM TranslationQueue";

    private readonly IDatabase db;

    public TranslationQueue()
    {
      this.db = new PetaPoco.Database(ModuleConstants.ConnectionStringName);
    }

    /// <summary>
    /// Dispose disposes this database too, so the caller hands ownership of it to the queue.
    /// </summary>
    public TranslationQueue(IDatabase db)
    {
      this.db = db;
    }

    public void Dispose()
    {
      if (this.db != null)
      {
        this.db.Dispose();
      }
    }

    /// <summary>
    /// Add new item to queue.
    /// </summary>
    /// <param name="item">Item to translate</param>
    /// <param name="sourceLanguage">Source language</param>
    /// <param name="targetLanguages">Target languages</param>
    /// <returns>List of submitted items</returns>
    public List<QueuedItem> QueueItem(Item item, string sourceLanguage, IEnumerable<string> targetLanguages)
    {
      // Collects every row touched: revived rows, new content rows and, for media items, their
      // media rows.
      var items = new List<QueuedItem>();

      // Media folders are excluded, so only media files themselves get a second row for their
      // binary content.
      bool isMediaItem = item.Paths.IsMediaItem && item.TemplateID != TemplateIDs.MediaFolder;

      foreach (var targetLanguage in targetLanguages)
      {
        // Re-read on each pass, so a row inserted for an earlier target language in this loop is
        // visible here and its FileUri can be reused.
        var queuedItemsList = this.GetAllItemsIncludingDeleted(item.ID, sourceLanguage).ToList();

        var existingItemsList = queuedItemsList.Where(x => x.TargetLanguage == targetLanguage).ToList();

        // Existing rows for this target, Deleted ones included, are set back to Waiting with the
        // current revision and a cleared error instead of getting a duplicate.
        if (existingItemsList.Any())
        {
          foreach (var queuedItem in existingItemsList)
          {
            var serializer = new XmlExporter(item);
            this.Wait(queuedItem, serializer.GetRevision());
            items.Add(queuedItem);
          }
        }
        else
        {
          QueuedItem queuedItem;

          if (queuedItemsList.Any())
          {
            // A new target language joins the file of the newest non-media row, so all languages
            // of an item share one FileUri. For example, with rows for de and fr, an added es row
            // gets the same file.
            var fileUri = queuedItemsList.Where(x => !x.MediaContent).OrderByDescending(x => x.Created).First().FileUri;

            queuedItem = GetItemWithFileUri(item, fileUri, sourceLanguage, targetLanguage);
          }
          else
          {
            // First submission for this item and source language, so a new FileUri is derived from
            // the item path and ID.
            queuedItem = GetItem(item, sourceLanguage, targetLanguage, XmlExporter.XmlFileFormat);
          }

          items.Add(queuedItem);

          this.db.Insert(queuedItem);

          if (isMediaItem)
          {
            var serializer = new MediaExporter(item);

            // The media row gets its own FileUri, built with the media exporter's file format.
            var mediaQueuedItem = GetItem(item, sourceLanguage, targetLanguage, serializer.FileFormat);
            mediaQueuedItem.MediaContent = true;
            this.db.Insert(mediaQueuedItem);
            items.Add(mediaQueuedItem);
          }
        }

      }

      return items;
    }

    private static QueuedItem GetItem(Item item, string sourceLanguage, string targetLanguage, string fileFormat)
    {
      // The first eight characters of the item's short ID go into the URI next to the full path.
      var shortName = item.ID.ToShortID().ToString().Substring(0, 8);
      var fileUri = new FileUri(item.Paths.FullPath, shortName, sourceLanguage, fileFormat).ToString();

      return GetItemWithFileUri(item, fileUri, sourceLanguage, targetLanguage);
    }

    private static QueuedItem GetItemWithFileUri(Item item, string fileUri, string sourceLanguage, string targetLanguage)
    {
      var serializer = new XmlExporter(item);

      var queuedItem = new QueuedItem
      {
        ItemId = item.ID.ToString(),
        Path = item.Paths.FullPath,
        FileUri = fileUri,
        SourceDatabase = item.Database.Name,
        SourceLanguage = sourceLanguage,
        Status = ModuleConstants.WaitingStatus,
        TargetLanguage = targetLanguage,
        SubmittedBy = GetContextUser(),
        Created = DateTime.UtcNow
      };

      // All timestamps start at the same UTC creation time.
      queuedItem.Updated = queuedItem.Created;
      queuedItem.Submitted = queuedItem.Created;
      queuedItem.LastModified = queuedItem.Created;
      queuedItem.Revision = serializer.GetRevision();

      return queuedItem;
    }

    private static string GetContextUser()
    {
      // Any failure reading the context user yields an empty SubmittedBy rather than aborting the
      // queueing.
      try
      {
        return Sitecore.Context.User.Name;
      }
      catch (Exception)
      {
      }

      return string.Empty;
    }

    public void Wait(QueuedItem queuedItem, string revision)
    {
      this.db.Update<QueuedItem>(Sql.Builder.Append(WaitItemQuery, revision, queuedItem.Id));
    }

    public void Push(QueuedItem queuedItem)
    {
      this.db.Update<QueuedItem>(Sql.Builder.Append(PushItemQuery, DateTime.UtcNow, queuedItem.Id));
    }

    public void Pull(QueuedItem queuedItem)
    {
      this.db.Update<QueuedItem>(Sql.Builder.Append(PullItemQuery, DateTime.UtcNow, queuedItem.Id));
    }

    public void Apply(QueuedItem queuedItem)
    {
      this.db.Update<QueuedItem>(Sql.Builder.Append(ApplyTranslationQuery, DateTime.UtcNow, queuedItem.Id));
    }

    /// <summary>
    /// Also updates the passed object, so callers see the new state without reloading. The flag is
    /// stored as 0 or 1.
    /// </summary>
    public void Lock(QueuedItem queuedItem)
    {
      queuedItem.Locked = true;
      this.db.Update<QueuedItem>(Sql.Builder.Append(LockUnlockItemQuery, Convert.ToByte(queuedItem.Locked), queuedItem.Id));
    }

    public void Unlock(QueuedItem  queuedItem)
    {
      queuedItem.Locked = false;
      this.db.Update<QueuedItem>(Sql.Builder.Append(LockUnlockItemQuery, Convert.ToByte(queuedItem.Locked), queuedItem.Id));
    }

    /// <summary>
    /// The reason goes to LastError; Wait clears it again when the item is queued anew.
    /// </summary>
    public virtual void Fail(QueuedItem queuedItem, string reason)
    {
      this.db.Update<QueuedItem>(Sql.Builder.Append(FailItemQuery, reason, queuedItem.Id));
    }

    public void SetLastModified(QueuedItem queuedItem, DateTime lastModified)
    {
      queuedItem.LastModified = lastModified;
      this.db.Update<QueuedItem>(Sql.Builder.Append(SetLastModifiedQuery, lastModified, queuedItem.Id));
    }

    /// <summary>
    /// Takes the publish date from the profile's recently published list, matched on FileUri and on
    /// the target language mapped to its Lanvodex locale. When nothing matches, it throws
    /// ApplicationException and leaves the row unchanged.
    /// </summary>
    public void SetLastModified(QueuedItem queuedItem, TranslationProfile profile)
    {
      String lanvodexLocale = profile.GetLanvodexLocale(queuedItem.TargetLanguage);

      PublishedItem item = profile.GetPublishedFilesClient().GetRecentlyPublished().Where(x => x.fileUri == queuedItem.FileUri).Where(x => x.localeId == lanvodexLocale).FirstOrDefault();

      if (item != null)
      {
        queuedItem.LastModified = item.publishDate;
        db.Update<QueuedItem>(Sql.Builder.Append(SetLastModifiedQuery, item.publishDate, queuedItem.Id));
      }
      else
      {
        throw new ApplicationException(String.Format("Could not find and update published date for fileUri=\"{0}\", lanvodex language=\"{1}\", Profile=\"{2}\"", queuedItem.FileUri, lanvodexLocale, profile.Name));
      }
    }

    public QueuedItem Get(int id)
    {
      return this.db.SingleOrDefault<QueuedItem>(GetItemQuery, id);
    }

    /// <summary>
    /// Unlike GetAllItems(fileUri), this returns rows of every status, Deleted included.
    /// </summary>
    public IEnumerable<QueuedItem> Get(string fileUri)
    {
      return this.db.Query<QueuedItem>(Sql.Builder.Append(GetItemByFileUriQuery, fileUri));
    }

    /// <summary>
    /// A soft delete: the row stays and only its status changes.
    /// </summary>
    public void Delete(int id)
    {
      this.db.Update<QueuedItem>(Sql.Builder.Append(DeleteItemQuery, id));
    }

    public void UpdatePath(QueuedItem queuedItem, string path)
    {
      queuedItem.Path = path;
      // Writes the whole row from the object, not only Path, so any other unsaved changes on it
      // are stored as well.
      this.db.Update(queuedItem);
    }

    public void SetCompletion(QueuedItem queuedItem, int percentComplete)
    {
      this.db.Update<QueuedItem>(Sql.Builder.Append(SetPercentCompleteQuery, percentComplete, queuedItem.Id));
    }

    public void SetWordCount(QueuedItem queuedItem, int wordCount)
    {
      this.db.Update<QueuedItem>(Sql.Builder.Append(SetWordCountQuery, wordCount, queuedItem.Id));
    }

    public IEnumerable<QueuedItem> GetAllItems()
    {
      // Each Append restarts at @0 because PetaPoco's Sql builder numbers the arguments of every
      // fragment on its own.
      return this.db.Query<QueuedItem>(Sql.Builder.Append(SelectFromTranslationQueue).Append("WHERE Status<>@0", ModuleConstants.DeletedStatus));
    }

    public Page<QueuedItem> FindItems(DataTablesPageRequest pageRequest)
    {
      Sql query = Sql.Builder.Append(SelectFromTranslationQueue);

      if (pageRequest.Search != null)
      {
        var whereParts = new List<string>();
        var args = new List<object>();

        if (pageRequest.Search.Statuses != null)
        {
          var statusesList = new List<string>();
          foreach (var status in pageRequest.Search.Statuses)
          {
            statusesList.Add("Status = @" + args.Count);
            args.Add(status);
          }
          whereParts.Add("(" + string.Join(" OR ", statusesList) + ")");
        }

        if (pageRequest.Search.Languages != null)
        {
          var langList = new List<string>();

          foreach (var lang in pageRequest.Search.Languages)
          {
            langList.Add("TargetLanguage = @" + args.Count);
            args.Add(lang);
          }

          whereParts.Add("(" + string.Join(" OR ", langList) + ")");
        }

        if (pageRequest.Search.Submitters != null)
        {
          var contribList = new List<string>();

          foreach (var contrib in pageRequest.Search.Submitters)
          {
            contribList.Add("SubmittedBy = @" + args.Count);
            args.Add(contrib);
          }

          whereParts.Add("(" + string.Join(" OR ", contribList) + ")");
        }

        // The content filter applies only when exactly one kind is chosen. "Content" selects
        // non-media rows, and any other value selects media rows.
        if (pageRequest.Search.Content != null && pageRequest.Search.Content.Count ==1)
        {
          var contentList = new List<string>();

          contentList.Add(pageRequest.Search.Content.First()  == "Content" ? "MediaContent = 0" : "MediaContent = 1");

          whereParts.Add("(" + string.Join(" OR ", contentList) + ")");
        }

        var whereClause = string.Join(" AND ", whereParts);
        if (!string.IsNullOrEmpty(whereClause))
        {
          // The path term is added last, so its index is args.Count - 1 once it has been added.
          args.Add("%" + pageRequest.Search.Path + "%");
          query.Append("WHERE (" + whereClause + ") AND Path LIKE @" + (args.Count - 1), args.ToArray());
        }
        else if (!string.IsNullOrEmpty(pageRequest.Search.Path))
        {
          query.Append("WHERE Path LIKE @0", "%" + pageRequest.Search.Path + "%");
        }
      }

      var orderBy = Convert.ToString(pageRequest.OrderBy);
      // The sort column is concatenated into the SQL, so it is limited to one word of letters,
      // digits or underscores and falls back to Id otherwise. The direction is always ASC or DESC.
      if (!Regex.IsMatch(orderBy ?? string.Empty, @"^\w+$"))
      {
        orderBy = "Id";
      }

      var orderDir = string.Equals(Convert.ToString(pageRequest.OrderDir), "desc", StringComparison.OrdinalIgnoreCase) ? "DESC" : "ASC";

      query.Append("ORDER BY " + orderBy + " " + orderDir);

      // DataTables sends a row offset, which is turned into a 1-based page number. For example,
      // DisplayStart 50 with DisplayLength 25 gives page 3.
      int page = pageRequest.DisplayLength == 0 ? 1 : (pageRequest.DisplayStart / pageRequest.DisplayLength) + 1;

      return this.db.Page<QueuedItem>(page, pageRequest.DisplayLength, query);
    }

    public void DeleteAllItems()
    {
      this.db.Execute(CleanUpQuery);
    }

    public IEnumerable<string> GetAllSubmitters()
    {
      // Lists distinct submitters across all rows, Deleted ones included.
      return this.db.Query<string>(Sql.Builder.Append(SelectSubmitters));
    }

    public IEnumerable<QueuedItem> GetAllItems(string fileUri)
    {
      return
        this.db.Query<QueuedItem>(
          Sql.Builder.Append(SelectFromTranslationQueue).Append("WHERE Status<>@0", ModuleConstants.DeletedStatus).Append("AND FileUri=@0",
            fileUri));
    }

    public IEnumerable<QueuedItem> GetAllItems(string fileUri, string targetLanguage)
    {
      return
        this.db.Query<QueuedItem>(
          Sql.Builder.Append(SelectFromTranslationQueue).Append("WHERE Status<>@0", ModuleConstants.DeletedStatus).Append("AND FileUri=@0",
            fileUri).Append("AND TargetLanguage=@0", targetLanguage));
    }

    public IEnumerable<QueuedItem> GetAllItems(ID itemId)
    {
      return
        this.db.Query<QueuedItem>(
          Sql.Builder.Append(SelectFromTranslationQueue).Append("WHERE Status<>@0", ModuleConstants.DeletedStatus).Append("AND ItemId=@0",
            itemId.ToString()));
    }

    public IEnumerable<QueuedItem> GetAllItems(ID itemId, string sourceLanguage)
    {
      return
        this.db.Query<QueuedItem>(
          Sql.Builder.Append(SelectFromTranslationQueue).Append("WHERE Status<>@0", ModuleConstants.DeletedStatus).Append("AND ItemId=@0",
                                                                                                      itemId.ToString()).
            Append("AND SourceLanguage=@0", sourceLanguage));
    }

    public IEnumerable<QueuedItem> GetAllItems(ID itemId, string sourceLanguage, string targetLanguage)
    {
      return
        this.db.Query<QueuedItem>(
          Sql.Builder.Append(SelectFromTranslationQueue).Append("WHERE Status<>@0", ModuleConstants.DeletedStatus).Append("AND ItemId=@0",
                                                                                                      itemId.ToString()).
            Append("AND SourceLanguage=@0", sourceLanguage).Append("AND TargetLanguage=@0", targetLanguage));
    }

    /// <summary>
    /// Keeps Deleted rows so QueueItem can revive them and reuse their FileUri.
    /// </summary>
    public IEnumerable<QueuedItem> GetAllItemsIncludingDeleted(ID itemId, string sourceLanguage)
    {
      return
        this.db.Query<QueuedItem>(
          Sql.Builder.Append(SelectFromTranslationQueue).Append("WHERE ItemId=@0",
                                                                itemId.ToString()).
            Append("AND SourceLanguage=@0", sourceLanguage));
    }

    public IEnumerable<QueuedItem> GetWaitingItems()
    {
      return this.GetItems(ModuleConstants.WaitingStatus);
    }

    public IEnumerable<QueuedItem> GetPushedItems()
    {
      return this.GetItems(ModuleConstants.PushedStatus);
    }

    public IEnumerable<QueuedItem> GetPulledItems()
    {
      return this.GetItems(ModuleConstants.PulledStatus);
    }

    /// <summary>
    /// Shared by the waiting, pushed and pulled lists; rows must match the status exactly.
    /// </summary>
    private IEnumerable<QueuedItem> GetItems(string status)
    {
      return this.db.Query<QueuedItem>(Sql.Builder.Append(SelectFromTranslationQueue).Append("WHERE Status=@0", status));
    }
  }
}
