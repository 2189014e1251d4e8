/*
 * Checks the translation progress of queued items with the remote file API and writes changes back
 * to the translation queue. UpdateStatus takes a group of queued rows sharing one key, resolves
 * the source item and its profile from the first row, then calls QueryStatus for each row.
 * QueryStatus tries the status cache, then the API, and picks the entry for the row's target
 * locale. It updates word count and completion in the queue when they differ, then caches the file
 * status. GetPercentComplete turns string counts into the percentage stored on the queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sitecore;
using Sitecore.Data;
using Sitecore.Globalization;
using Sitecore.StringExtensions;
using Lanvodex.Api.File;
using Lanvodex.Api.Model;
using Lanvodex.Connector.Diagnostics;
using Lanvodex.Connector.Model;
using Lanvodex.Connector.Translation.Profile;

namespace Lanvodex.Connector.Translation.Status {
    public class StatusManager {
        /// <summary>
        /// Substring of the API error message that marks a file as deleted remotely;
        /// GetStatusFromApi uses it to fail the queue row.
        /// </summary>
        private const string FileDeletedErrorText = "could not be found (Field: fileUri)";
        private readonly TranslationQueue queue;
        private readonly StatusCache statusCache;
        private readonly Database db;

        public ProfileService profileService { get; set; }

        /// <summary>
        /// This constructor leaves profileService unset, so callers must assign it before calling
        /// UpdateStatus.
        /// </summary>
        public StatusManager(TranslationQueue queue, Database database) {
            this.statusCache = new StatusCache();
            this.queue = queue;
            this.db = database;
        }

        public StatusManager() {
            db = Database.GetDatabase("master");
            // Caching is switched off here, so every QueryStatus call through this instance goes
            // to the API.
            statusCache = new StatusCache { CachingEnabled = false };
            profileService = new ProfileService();
            queue = new TranslationQueue();
        }

        public void DisableCaching() {
            statusCache.CachingEnabled = false;
        }

        /// <summary>
        /// Returns false when the argument is not a grouping of queued items, the source item is
        /// missing from the database in its source language, or no profile covers it. Otherwise it
        /// returns true, even after an error, which is logged and written to the audit trail.
        /// </summary>
        public object UpdateStatus(object o) {
            var group = o as IGrouping<string, QueuedItem>;
            if (group == null) {
                return false;
            }

            try {
                var firstItem = group.First();
                LanvodexLogger.Log.Debug(string.Format("Going to check status for fileUri=\"{0}\", itemPath=\"{1}\" ({2}), sitecore sourceLanguage=\"{3}\"", firstItem.FileUri, firstItem.Path, firstItem.ItemId, firstItem.SourceLanguage));
                var sitecoreItem = db.GetItem(firstItem.ItemId, Language.Parse(firstItem.SourceLanguage));
                if (sitecoreItem == null) {
                    return false;
                }

                // All rows in the group share the profile of the first row's item.
                var profile = profileService.GetProfile(sitecoreItem);
                if (profile == null) {
                    return false;
                }

                foreach (var queuedItem in group) {
                    LanvodexLogger.Log.Debug(string.Format("Checking and updating status for item itemPath=\"{0}\" ({1}), Profile=\"{2}\", sitecore targetLanguage=\"{3}\"", sitecoreItem.Paths.FullPath, queuedItem.ItemId, profile.Name, queuedItem.TargetLanguage));

                    // Check if locale is supported by profile
                    profile.EnsureLocaleIsSupported(queuedItem.TargetLanguage);
                    // An exception from the locale check or the status query ends the loop, so
                    // later rows in the group are not checked on this pass.
                    QueryStatus(queuedItem, profile);
                }
            } catch (Exception ex) {
                AuditTrail.LogError("Failed to check status of '{0}'".FormatWith(group.Key));
                LanvodexLogger.Log.Error(string.Format("Error updating status for item itemPath=\"{0}\" ({1})", group.First().Path, group.First().ItemId), ex);
                return true;
            }

            return true;
        }

        public FileStatusItem QueryStatus(QueuedItem queuedItem, TranslationProfile profile) {
            AuditTrail.LogInfo("Checking status of itemPath=\"{0}\", sitecore targetLanguage=\"{1}\"".FormatWith(queuedItem.Path, queuedItem.TargetLanguage));

            FileStatusItem languageStatus = null;
            var translator = (queuedItem.MediaContent ? profile.GetMediaTranslator() : profile.GetTranslator());
            var lanvodexLocale = profile.GetLanvodexLocale(queuedItem.TargetLanguage);

            // A cached file status only counts as a hit when it holds an entry for this row's
            // locale; otherwise the API is asked again.
            var status = statusCache.GetFromCache(queuedItem);
            if (status != null) {
                languageStatus = status.items.FirstOrDefault(x => x.localeId == lanvodexLocale);
                if (languageStatus != null) {
                    LanvodexLogger.Log.Debug(string.Format("Return item status from cache itemPath=\"{0}\" ({1}), sitecore targetLanguage=\"{2}\", Profile=\"{3}\"", queuedItem.Path, queuedItem.ItemId, queuedItem.TargetLanguage, profile.Name));
                    return languageStatus;
                }
            }

            // A null result means the call failed. The row then reports zero counts, and nothing
            // is written to the queue or cache.
            status = GetStatusFromApi(queuedItem, translator);
            if (status == null) {
                LanvodexLogger.Log.Debug(string.Format("Could not get file status from lanvodex itemPath=\"{0}\" ({1}), Profile=\"{2}\"", queuedItem.FileUri, queuedItem.ItemId, profile.Name));
                languageStatus = new FileStatusItem {
                    localeId = lanvodexLocale,
                    authorizedStringCount = 0,
                    completedStringCount = 0
                };
                return languageStatus;
            }

            languageStatus = status.items.FirstOrDefault(x => x.localeId == lanvodexLocale);
            if (languageStatus == null) {
                LanvodexLogger.Log.Debug(string.Format("Could not find status for item itemPath=\"{0}\" ({1}) and locale=\"{2}\", Profile=\"{3}\"", queuedItem.FileUri, queuedItem.ItemId, queuedItem.TargetLanguage, profile.Name));
                languageStatus = new FileStatusItem {
                    localeId = lanvodexLocale,
                    authorizedStringCount = 0,
                    completedStringCount = 0
                };
                return languageStatus;
            }


            // The queue is updated before caching, so later cache hits skip the update, which has
            // already run for that status.
            UpdateItemIfNeeded(queuedItem, languageStatus, status);

            statusCache.AddToCache(status, queuedItem);

            AuditTrail.LogSuccess("Checked status of itemPath=\"{0}\", sitecore targetLanguage=\"{1}\"".FormatWith(queuedItem.Path, queuedItem.TargetLanguage));

            return languageStatus;
        }

        private FileStatus GetStatusFromApi(QueuedItem queuedItem, FileApiClient translator) {
            FileStatus status = null;
            try {
                status = translator.GetFileStatus(queuedItem.FileUri);
            } catch (Exception e) {
                // Only the not-found error fails the queue row. All other errors are dropped
                // without logging, and the method returns null.
                if (e.Message.Contains(FileDeletedErrorText)) {
                    queue.Fail(queuedItem, string.Format("File {0} could not be found in Lanvodex", queuedItem.FileUri));
                }
            } 
            return status;
        }

        /// <summary>
        /// Unlike the private overload, this one logs every error and never changes the queue.
        /// </summary>
        public FileStatus GetStatusFromApi(string fileUri, FileApiClient translator) {
            FileStatus status = null;
            try {
                status = translator.GetFileStatus(fileUri);
            } catch (Exception e) {
                LanvodexLogger.Log.Error(string.Format("Could not get file status from lanvodex fileUri=\"{0}\"", fileUri), e);
            }
            return status;
        }

        private void UpdateItemIfNeeded(QueuedItem queuedItem, FileStatusItem languageStatus, FileStatus status) {
            // Writes happen only on change, so repeated checks of an unchanged file issue no queue
            // updates.
            if (queuedItem.WordCount != status.totalWordCount) {
                queue.SetWordCount(queuedItem, status.totalWordCount);
            }

            var percent = GetPercentComplete(languageStatus);
            if (queuedItem.PercentComplete != percent) {
                LanvodexLogger.Log.Info(string.Format("Status is updated from {0}% to {1}% for itemPath=\"{2}\" ({3}), sitecore targetLanguage=\"{4}\"", queuedItem.PercentComplete, percent, queuedItem.Path, queuedItem.ItemId, queuedItem.TargetLanguage));
                queue.SetCompletion(queuedItem, percent);
            }
        }

        /// <summary>
        /// With authorized 3 and completed 1, the result is 1 / (1 + 3) * 100 = 25; with authorized
        /// 0 and completed 5, it is TranslationComplete. When both counts are 0, the file is
        /// complete if every string is excluded (total minus excluded is 0), and 0 otherwise.
        /// Convert.ToInt32 rounds, so 2 of 3 gives 66.67 and becomes 67.
        /// </summary>
        public virtual int GetPercentComplete(FileStatusItem status) {
            if (status.authorizedStringCount + status.completedStringCount == 0) {
                return status.totalStringCount - status.excludedStringCount == 0 ? ModuleConstants.TranslationComplete : 0;
            }
            return status.authorizedStringCount == 0 ? ModuleConstants.TranslationComplete : Convert.ToInt32((float)status.completedStringCount / (float)(status.completedStringCount + status.authorizedStringCount) * 100);
        }

        /// <summary>
        /// Maps queue status codes to display titles. It is filled under a lock on the first
        /// GetStatus call, and any unmapped status is returned unchanged.
        /// </summary>
        static readonly Dictionary<string, string> statusTitles = new Dictionary<string, string>();
        public static string GetStatus(QueuedItem item) {
            lock (statusTitles) {
                if (!statusTitles.Any()) {
                    statusTitles.Add(ModuleConstants.WaitingStatus, "New");
                    statusTitles.Add(ModuleConstants.PushedStatus, "In Progress");
                    statusTitles.Add(ModuleConstants.FailedStatus, "Failed");
                    statusTitles.Add(ModuleConstants.PulledStatus, "Completed");
                }
            }

            return statusTitles.ContainsKey(item.Status) ? statusTitles[item.Status] : item.Status;
        }

    }
}
