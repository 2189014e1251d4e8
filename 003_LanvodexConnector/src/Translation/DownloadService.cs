/*
 * Applies a finished translation from the queue to content. DownloadItem resolves the
 * source-language item and its translation profile, gets an importer for the translated file,
 * finds or creates the item that receives the text, and lets the importer write into it.
 * GetImporter chooses XML or media import from the queued item's media flag. GetTargetItem
 * resolves the receiving item either in place or under a profile-mapped path, and
 * BuildTreeStructure creates any missing levels there. Each attempt past the lock check ends by
 * marking the queued item pulled or applied in the queue, and EnsureVersionPresence separately
 * adds a first version in a language and seeds it from another version's fields.
 */
using System;
using System.Linq;
using Sitecore.Data;
using Sitecore.Data.Fields;
using Sitecore.Data.Items;
using Sitecore.Data.Managers;
using Sitecore.Globalization;
using Sitecore.StringExtensions;
using Lanvodex.Connector.Model;
using Lanvodex.Connector.Transfer;
using Lanvodex.Connector.Translation.Profile;
using Lanvodex.Connector.Diagnostics;
using Lanvodex.Connector.Workflow;

namespace Lanvodex.Connector.Translation
{
    /// <summary> Download service class </summary>
    public class DownloadService
    {
        private readonly Database db;
        private readonly ProfileService profileService;
        private readonly TranslationQueue queue;
        /// <summary>
        /// Passed to the download audit entry; the first constructor defaults it to an empty
        /// string, while the injected constructor leaves it null.
        /// </summary>
        private readonly string source;

        /// <summary>
        /// Builds its collaborators itself, against the default ("master") database.
        /// </summary>
        public DownloadService(string source = "")
        {
            db = Database.GetDatabase(ModuleConstants.DefaultDatabase);
            profileService = new ProfileService();
            queue = new TranslationQueue();
            this.source = source;
        }

        /// <summary>
        /// Takes collaborators from the caller, so they can be replaced; source is not set here.
        /// </summary>
        public DownloadService(Database database, ProfileService profileService, TranslationQueue queue)
        {
            db = database;
            this.profileService = profileService;
            this.queue = queue;
        }

        /// <summary>
        /// Returns true only when the import ran without an exception; every early exit and failure
        /// returns false. With updateStatus true the item gets SetLastModified after a success and
        /// Pull in the finally block; with false it gets Apply in the finally block.
        /// </summary>
        public virtual bool DownloadItem(QueuedItem queuedItem, bool updateStatus)
        {
            AuditTrail.LogInfo(("Downloading translation of itemPath=\"{0}\", targetLanguage=\"{1}\", fileUri=\"{2}\"").FormatWith(queuedItem.Path, queuedItem.TargetLanguage, queuedItem.FileUri));

            // This check sits before the try, so a locked item returns without its queue entry
            // being pulled or applied.
            if (queuedItem.Locked)
            {
                LanvodexLogger.Log.Debug($"Attempt to download locked item itemPath=\"{queuedItem.Path}\", itemID=\"{queuedItem.ItemId}\" in targetLanguage=\"{queuedItem.TargetLanguage}\"");
                return false;
            }

            // Read in the source language and may be null; any exception that follows is caught
            // below, and the catch logs only when this item is non-null.
            var itemToDownload = db.GetItem(queuedItem.ItemId, LanguageManager.GetLanguage(queuedItem.SourceLanguage));
            try
            {
                var profile = profileService.GetProfile(itemToDownload );
                // This return and the one for an unsupported locale still run the finally block,
                // so the queue entry is updated even though nothing was imported.
                if (profile == null)
                {
                    LanvodexLogger.Log.Warn($"Cannot find profile for itemPath=\"{itemToDownload.Paths.FullPath}\", itemID=\"{queuedItem.ItemId}\", targetLanguage=\"{queuedItem.TargetLanguage}\", fileUri=\"{queuedItem.FileUri}\". Translation was not downloaded!");
                    return false;
                }

                LanvodexLogger.Log.Debug($"Downloading item itemPath=\"{itemToDownload.Paths.FullPath}\", itemID=\"{queuedItem.ItemId}\", targetLanguage=\"{queuedItem.TargetLanguage}\", fileUri=\"{queuedItem.FileUri}\", Profile=\"{profile.Name}\"");
                if (!profile.SupportsLocale(queuedItem.TargetLanguage))
                {
                    LanvodexLogger.Log.Error($"Error downloading item itemPath=\"{itemToDownload.Paths.FullPath}\", itemID=\"{queuedItem.ItemId}\". Profile=\"{profile.Name}\" does not contain locale mapping for targetLanguage=\"{queuedItem.TargetLanguage}\"");
                    return false;
                }

                // The importer is created first, so a failure to fetch the translated file throws
                // before GetTargetItem can create any missing target items.
                var importer = GetImporter(queuedItem, profile);
                var targetItem = GetTargetItem(queuedItem, profile);
                importer.UpdateItem(itemToDownload, targetItem);
                LanvodexLogger.Log.Info($"Applied translation to itemPath=\"{targetItem.Paths.FullPath}\", targetLanguage=\"{queuedItem.TargetLanguage}\", Profile=\"{profile.Name}\"");
                profile.GetAuditTrail().LogDownload(targetItem, queuedItem, profile, source);
                if (updateStatus)
                {
                    queue.SetLastModified(queuedItem, profile);
                }
            }
            catch (Exception e)
            {
                if (itemToDownload != null)
                {
                    AuditTrail.LogError("Failed to download translation for {0}, targetLanguage=\"{1}\"".FormatWith(itemToDownload.Paths.FullPath, queuedItem.TargetLanguage));
                    LanvodexLogger.Log.Error($"Error downloading item itemPath=\"{itemToDownload.Paths.FullPath}\", targetLanguage=\"{queuedItem.TargetLanguage}\"", e);
                }
                return false;
            }
            finally
            {
                // Runs on every path through the try, including the early returns and the catch.
                if (updateStatus)
                {
                    queue.Pull(queuedItem);
                }
                else
                {
                    queue.Apply(queuedItem);
                }
            }

            return true;
        }

        /// <summary>
        /// Maps the Sitecore target language to the profile's locale before fetching. With
        /// MediaContent false the file is read through the translator using the profile's retrieval
        /// type; with true a stream is opened through the media translator.
        /// </summary>
        public virtual ITranslationDataImporter GetImporter(QueuedItem queuedItem, TranslationProfile profile)
        {
            ITranslationDataImporter importer = null;
            var targetLocale = profile.GetLanvodexLocale(queuedItem.TargetLanguage);
            if (!queuedItem.MediaContent)
            {
                importer = new XmlImporter(profile.GetTranslator().GetFile(queuedItem.FileUri, targetLocale, profile.RetrievalType));
            }
            else
            {
                importer = new MediaImporter(profile.GetMediaTranslator().GetFileStream(queuedItem.FileUri, targetLocale));
            }
            return importer;
        }

        /// <summary>
        /// First throws if the profile has no locale whose Name equals the target language. With an
        /// empty TargetPath the translation lands on the same item ID in the target language, and
        /// null is returned, after logging, when that lookup fails. Otherwise the item's full path
        /// is mapped through the profile to a target path. An item already there is returned,
        /// checkOnly returns the lookup result even when it is null, and only in the remaining case
        /// are missing items created.
        /// </summary>
        public Item GetTargetItem(QueuedItem queuedItem, TranslationProfile profile, bool checkOnly = false)
        {
            // Find the item in the database
            var locale = profile.Locales.First(x => x.Name == queuedItem.TargetLanguage);
            Language targetLanguage = LanguageManager.GetLanguage(queuedItem.TargetLanguage);

            LanvodexLogger.Log.Debug($"Get target item itemPath=\"{queuedItem.Path}\", itemID=\"{queuedItem.ItemId}\" for targetLanguage=\"{targetLanguage}\"");
            if (string.IsNullOrEmpty(locale.TargetPath))
            {
                var itemToSave = db.GetItem(queuedItem.ItemId, targetLanguage);
                if (itemToSave == null)
                {
                    LanvodexLogger.Log.Error($"Cannot select from DB target item itemPath=\"{queuedItem.Path}\", itemID=\"{queuedItem.ItemId}\" for targetLanguage=\"{targetLanguage}\"");
                }
                    
                return itemToSave;
            }

            var item = db.GetItem(queuedItem.ItemId, targetLanguage);
            var targetPath = profile.GetTargetItemPath(item.Paths.FullPath, locale);
            var targetItem = db.GetItem(targetPath, targetLanguage);
            if (targetItem != null || checkOnly)
            {
                return targetItem;
            }

            return BuildTreeStructure(targetPath, item);
        }

        /// <summary>
        /// Walks up the target path until it finds an existing item, then creates each missing
        /// level on the way back down, naming and templating each new item after the source item at
        /// the same depth. Example: for "/a/fr/home/about/" the trailing "/" is trimmed; if
        /// "/a/fr/home/about" is missing, the call recurses on "/a/fr/home" with the source item's
        /// parent, and a child named after the source item is added under whatever that returns.
        /// </summary>
        private Item BuildTreeStructure(string path, Item sourceItem)
        {
            // Without trimming, "/a/b/" would give the parent "/a/b" instead of "/a", because
            // LastIndexOf would find the trailing separator.
            path = path.TrimEnd(ModuleConstants.ItemPathSeparator);
            var toreturn = db.GetItem(path, sourceItem.Language);
            if (toreturn == null)
            {
                var parentPath = path.Substring(0, path.LastIndexOf(ModuleConstants.ItemPathSeparator));
                toreturn = BuildTreeStructure(parentPath, sourceItem.Parent).Add(sourceItem.Name, sourceItem.Template);
            }
            return toreturn;
        }
        
        /// <summary>
        /// Does nothing when the item already has a version in targetLanguage. Otherwise it adds
        /// one and copies into it each field of the passed item that is not shared, not a standard
        /// field (name starting with "__") and not blank-named, writing between BeginEdit and
        /// EndEdit so the values are saved together.
        /// </summary>
        public void EnsureVersionPresence(Item item, Language targetLanguage)
        {
            var scItemInTargetLang = item.Database.GetItem(item.ID, targetLanguage);
            if (scItemInTargetLang.Versions.Count > 0)
            {
                return;
            }

            //if versions collection is empty - there is no version for such language
            //we should create new version for item 
            var createdItem = scItemInTargetLang.Versions.AddVersion();
            if (createdItem == null)
            {
                return;
            }

            createdItem.Editing.BeginEdit();
            foreach (Field field in item.Fields)
            {
                if (!field.Shared && !field.Name.StartsWith("__") && field.Name.Trim() != string.Empty)
                {
                    createdItem.Fields[field.Name].Value = field.Value;
                }
            }
            createdItem.Editing.EndEdit();
        }
    }
}
