/*
 * Records audit events for translation actions on content items and keeps a small in-memory list
 * of status messages. Each AuditTrail.Log* method reads the current Sitecore user and fills an
 * AuditLogBuilder with the item's id, path, file URI, locales, versions and profile data. It then
 * queues a work item that converts the builder to an AuditLog and posts it through the audit API
 * client; failures there go to the logger. The static LogInfo, LogWarning, LogSuccess and LogError
 * methods instead push labelled messages into a shared queue capped at 100, which GetAllMessages
 * returns oldest first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Sitecore;
using Sitecore.Configuration;
using Sitecore.Diagnostics;
using Sitecore.Pipelines;
using Lanvodex.Api.Model;
using Lanvodex.Connector.Diagnostics;
using Lanvodex.Connector.Translation;

namespace Lanvodex.Connector.Model
{
    public class AuditLog : BaseAuditLog
    {
        /// <summary>
        /// Item-level details sent with the base event fields; both constructors set it, so it is
        /// never null after construction.
        /// </summary>
        public AuditLogData clientData { get; private set; }

        public AuditLog()
        {
            clientData = new AuditLogData();
        }

        /// <summary>
        /// Copies each builder field into the event, except actionTime, which is set to the UTC
        /// time at which this constructor runs.
        /// </summary>
        public AuditLog(AuditLogBuilder builder)
        {
            clientData = new AuditLogData();
            actionType = builder.actionType;
            actionTime = DateTime.UtcNow;
            clientUserId = builder.clientUserId;
            clientUserEmail = builder.clientUserEmail;
            clientUserName = builder.clientUserName;
            fileUri = builder.fileUri;
            clientData.ItemId = builder.clientData.ItemId;
            clientData.Path = builder.clientData.Path;
            translationJobName = builder.translationJobName;
            translationJobUid = builder.translationJobUid;
            translationJobDueDate = builder.translationJobDueDate;
            translationJobAuthorize = builder.translationJobAuthorize;
            batchUid = builder.batchUid;
            clientData.SourceVersion = builder.clientData.SourceVersion;
            clientData.TargetVersion = builder.clientData.TargetVersion;
            clientData.SourceDatabase = builder.clientData.SourceDatabase;
            clientData.LastPublished = builder.clientData.LastPublished;
            clientData.Locked = builder.clientData.Locked;
            clientData.Source = builder.clientData.Source;
            clientData.ProfileName = builder.clientData.ProfileName;
            sourceLocaleId = builder.sourceLocaleId;
            targetLocaleIds = builder.targetLocaleIds;
            envId = builder.envId;
            description = builder.description;
        }
    }

    public class AuditLogData
    {
        public string ItemId { get; set; }
        public string Path { get; set; }
        public string SourceDatabase { get; set; }
        public int? SourceVersion { get; set; }
        public int? TargetVersion { get; set; }
        /// <summary>
        /// Serialized through IsoDateTimeJsonConverter; it is null when the queued item had no
        /// modification time (see AddCommonDataInAuditLog).
        /// </summary>
        [JsonConverter(typeof(IsoDateTimeJsonConverter))]
        public DateTime? LastPublished { get; set; }

        public bool Locked { get; set; }
        public string Source { get; set; }
        public string ProfileName { get; set; }
    }

    public class AuditTrail
    {
        private const int DefaultQueueSize = 100;
        /// <summary>
        /// Static, so every AuditTrail instance and every request share one list; with a capacity
        /// of 100, the 101st message pushes out the oldest.
        /// </summary>
        private static readonly FixedSizeQueue<AuditItem> queue = new FixedSizeQueue<AuditItem>(DefaultQueueSize);

        private readonly Lanvodex.Api.Project.AuditApiClient<AuditLog> auditApiClient;

        public AuditTrail(Lanvodex.Api.Project.AuditApiClient<AuditLog> auditApiClient)
        {
            this.auditApiClient = auditApiClient;
        }

        public virtual void LogUpload(Sitecore.Data.Items.Item sitecoreItem, QueuedItem item, TranslationProfile profile, string translationJobUid, string translationJobName, bool translationJobAuthorized, string batchUid, IEnumerable<string> targetLanguages)
        {
            // Only the upload path is wrapped in try/catch, so errors while gathering item or
            // profile data are logged here; the other Log* methods let such errors reach their
            // caller.
            try
            {
                var client = Context.User;
                // Appending an empty string turns the item id into its string form.
                var log = new AuditLogBuilder(profile.BucketName, ModuleConstants.Audit.Upload, client.Name, sitecoreItem.ID + "", item.FileUri, sitecoreItem.Paths.FullPath)
                    .WithSourceLocale(item.SourceLanguage)
                    .WithSourceVersion(sitecoreItem.Version.Number)
                    .WithJob(translationJobName, translationJobUid, translationJobAuthorized, batchUid);

                // Target languages are mapped to the profile's locale codes and deduplicated for
                // the description text only; two languages mapping to the same code appear once
                // there, while every unmapped name is still added as a target locale below.
                string locales = string.Join(",", targetLanguages.Select(x => profile.GetLanvodexLocale(x)).Distinct().ToArray());
                log.WithDescription(string.Format("Item \"{0}\" was pushed to Lanvodex. Locales=\"{1}\"", sitecoreItem.Paths.FullPath, locales));
                AddCommonDataInAuditLog(log, item, profile);

                targetLanguages.ToList().ForEach(x => log.WithTargetLocale(x));

                // The cast to AuditLog runs inside the lambda, on the pool thread, after this
                // method has returned, so every change to the builder must come before this line.
                ThreadPool.QueueUserWorkItem(task => AuditInBackground((AuditLog)log));
            }
            catch (Exception e)
            {
                LanvodexLogger.Log.Error("Failed to audit the upload", e);
            }
        }

        public virtual void LogDownload(Sitecore.Data.Items.Item sitecoreItem, QueuedItem item, TranslationProfile profile, string source)
        {
            var client = Context.User;

            // Download events carry the target version instead of the source version, plus the
            // source label passed in by the caller.
            var log = new AuditLogBuilder(profile.BucketName, ModuleConstants.Audit.Download, client.Name, sitecoreItem.ID + "", item.FileUri, sitecoreItem.Paths.FullPath)
                    .WithSourceLocale(item.SourceLanguage)
                    .WithTargetLocale(item.TargetLanguage)
                    .WithTargetVersion(sitecoreItem.Version.Number)
                    .WithSource(source);

            AddCommonDataInAuditLog(log, item, profile);

            ThreadPool.QueueUserWorkItem(task => AuditInBackground((AuditLog)log));
        }

        public virtual void LogLocking(Sitecore.Data.Items.Item sitecoreItem, QueuedItem item, TranslationProfile profile)
        {
            var client = Context.User;

            // Lock and unlock events record the same item version number as both the source and
            // the target version.
            var log = new AuditLogBuilder(profile.BucketName, ModuleConstants.Audit.Lock, client.Name, sitecoreItem.ID + "", item.FileUri, sitecoreItem.Paths.FullPath)
                .WithTargetLocale(item.TargetLanguage)
                .WithTargetVersion(sitecoreItem.Version.Number)
                .WithSourceLocale(item.SourceLanguage)
                .WithSourceVersion(sitecoreItem.Version.Number);

            AddCommonDataInAuditLog(log, item, profile);

            ThreadPool.QueueUserWorkItem(task => AuditInBackground((AuditLog)log));
        }

        public virtual void LogUnlocking(Sitecore.Data.Items.Item sitecoreItem, QueuedItem item, TranslationProfile profile)
        {
            var client = Context.User;

            var log = new AuditLogBuilder(profile.BucketName, ModuleConstants.Audit.Unlock, client.Name, sitecoreItem.ID + "", item.FileUri, sitecoreItem.Paths.FullPath)
                .WithTargetLocale(item.TargetLanguage)
                .WithTargetVersion(sitecoreItem.Version.Number)
                .WithSourceLocale(item.SourceLanguage)
                .WithSourceVersion(sitecoreItem.Version.Number);

            AddCommonDataInAuditLog(log, item, profile);

            ThreadPool.QueueUserWorkItem(task => AuditInBackground((AuditLog)log));
        }

        public void LogCancel(Sitecore.Data.Items.Item sitecoreItem, QueuedItem item, TranslationProfile profile, IEnumerable<string> targetLanguages)
        {
            var client = Context.User;
            // Cancel events list every requested target language but carry no job data or
            // description.
            var log = new AuditLogBuilder(profile.BucketName, ModuleConstants.Audit.Cancel, client.Name, sitecoreItem.ID + "", item.FileUri, sitecoreItem.Paths.FullPath)
                .WithSourceLocale(item.SourceLanguage)
                .WithSourceVersion(sitecoreItem.Version.Number);
            AddCommonDataInAuditLog(log, item, profile);

            targetLanguages.ToList().ForEach(x => log.WithTargetLocale(x));

            ThreadPool.QueueUserWorkItem(task => AuditInBackground((AuditLog)log));
        }

        public void LogProfileChange(Sitecore.Data.Items.Item sitecoreItem, TranslationProfile profile)
        {
            var client = Context.User;
            // Profile events have no queued item, so the file URI is an empty string and only the
            // profile name is added as client data.
            var log = new AuditLogBuilder(profile.BucketName, ModuleConstants.Audit.ProfileUpdated, client.Name, sitecoreItem.ID + "", string.Empty, sitecoreItem.Paths.FullPath);
            AddCommonDataInAuditLog(log, profile);

            ThreadPool.QueueUserWorkItem(task => AuditInBackground((AuditLog)log));
        }

        public void LogProfileDeletion(Sitecore.Data.Items.Item sitecoreItem, TranslationProfile profile)
        {
            var client = Context.User;
            var log = new AuditLogBuilder(profile.BucketName, ModuleConstants.Audit.ProfileDeleted, client.Name, sitecoreItem.ID + "", string.Empty, sitecoreItem.Paths.FullPath);
            AddCommonDataInAuditLog(log, profile);

            ThreadPool.QueueUserWorkItem(task => AuditInBackground((AuditLog)log));
        }

        private void AddCommonDataInAuditLog(AuditLogBuilder builder, TranslationProfile profile)
        {
            builder.clientData.ProfileName = profile.Name;
        }

        private void AddCommonDataInAuditLog(AuditLogBuilder builder, QueuedItem item, TranslationProfile profile)
        {
            AddCommonDataInAuditLog(builder, profile);
            builder.clientData.SourceDatabase = item.SourceDatabase;
            // DateTime.MinValue on the item is treated as no date and stored as null.
            builder.clientData.LastPublished = item.LastModified == DateTime.MinValue ? new DateTime?() : item.LastModified;
            builder.clientData.Locked = item.Locked;
        }

        /// <summary>
        /// Runs on a pool thread; a failure is logged as text, and that log call also forwards it
        /// remotely when the thread has a project id.
        /// </summary>
        private void AuditInBackground(AuditLog log)
        {
            try
            {
                auditApiClient.Create(log);
            }
            catch (Exception e)
            {
                LanvodexLogger.Log.Error(e.ToString());
            }
        }

        public static void LogInfo(string message)
        {
            LogMessage(message, "info");
        }

        public static void LogWarning(string message)
        {
            LogMessage(message, "warning");
        }

        public static void LogSuccess(string message)
        {
            LogMessage(message, "success");
        }

        public static void LogError(string message)
        {
            LogMessage(message, "danger");
        }

        /// <summary>
        /// The label strings are stored as given; the messages live only in memory in the static
        /// queue.
        /// </summary>
        private static void LogMessage(string message, string label)
        {
            AuditItem item = new AuditItem()
            {
                Created = DateTime.UtcNow,
                Message = message,
                Label = label
            };

            queue.Enqueue(item);
        }

        public static IOrderedEnumerable<AuditItem> GetAllMessages()
        {
            // Dequeue copies the list without removing anything, so repeated calls return the same
            // messages; the copy is newest first and is re-sorted here so the oldest comes first.
            return queue.Dequeue().OrderBy(x => x.Created);
        }
    }

    public class AuditItem
    {
        public string Message { get; set; }
        public string Label { get; set; }
        public DateTime Created { get; set; }
    }

    public class DataTableSearch
    {
        public string Path;
        public List<string> Statuses;
        public List<string> Languages;
        public List<string> Submitters;
        public List<string> Content;
    }

    public class AuditLogPageRequest
    {
        public AuditLogSearch Search { get; set; }
        public int DisplayLength { get; set; }
        public int DisplayStart { get; set; }
        public string OrderBy { get; set; }
        public string OrderDir { get; set; }
    }

    public class DataTablesPageRequest
    {
        public DataTableSearch Search { get; set; }
        public int DisplayLength { get; set; }
        public int DisplayStart { get; set; }
        public string OrderBy { get; set; }
        public string OrderDir { get; set; }
    }

    public class AuditLogSearch
    {        
        public List<string> EventType;
        public List<string> Language;
        public string Submitter;
        public string Profile;
        public string Item;
        public string Job;
        public string Query;
    }
    
    /// <summary>
    /// Keeps at most Size items, with the newest at index 0; one lock guards every read and write,
    /// so concurrent callers see a consistent list.
    /// </summary>
    public class FixedSizeQueue<T>
    {
        private readonly List<T> queue = new List<T>();
        private readonly object syncObj = new object();

        public int Size { get; private set; }

        public FixedSizeQueue(int size)
        {
            Size = size;
        }

        public void Enqueue(T obj)
        {
            lock (syncObj)
            {
                queue.Insert(0, obj);
                if (queue.Count > Size)
                {
                    // Inserting at the front and then trimming from index Size onward drops the
                    // oldest entries; with Size 100 and 101 items, RemoveRange(100, 1) removes the
                    // last one.
                    queue.RemoveRange(Size, queue.Count - Size);
                }
            }
        }

        public T[] Dequeue()
        {
            lock (syncObj)
            {
                // Returns a snapshot array that later enqueues do not change.
                return queue.ToArray();
            }
        }
    }
}
