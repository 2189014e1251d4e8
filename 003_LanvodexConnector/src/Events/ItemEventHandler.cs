/*
 * Handles item deletion, save and move events, acting only on items in the master database or with
 * no database set. For translation profile items it first writes an audit trail entry. It then
 * looks up the translation queue entries recorded for the item's ID. On deletion, the remote file
 * is deleted through the item's profile translator and then the queue entries are removed. On save
 * or move, each entry's stored path is brought in line with the item's current full path.
 */
using System;
using System.Linq;
using Sitecore.Data.Items;
using Sitecore.Events;
using Lanvodex.Connector.Diagnostics;
using Lanvodex.Connector.Model;
using Lanvodex.Connector.Translation;
using Lanvodex.Connector.Translation.Profile;

namespace Lanvodex.Connector.Events
{
    public class ItemEventHandler
    {
        public void OnItemDeleted(object sender, EventArgs args)
        {
            if (args == null)
            {
                return;
            }

            var parameter = Event.ExtractParameter(args, 0) as Item;
            if (parameter == null)
            {
                return;
            }

            // A null Database does not return here, so such items are still processed.
            if (parameter.Database != null && parameter.Database.Name != "master")
            {
                return;
            }

            if (parameter.TemplateID == ModuleConstants.ProfileTemplateId)
            {
                var profile = new TranslationProfile(parameter);
                profile.GetAuditTrail().LogProfileDeletion(parameter, profile);
            }

            var queue = new TranslationQueue();
            // Materialized once because the list is checked, indexed and looped over below.
            var translationJobItems = queue.GetAllItems(parameter.ID).ToList();
            
            if(!translationJobItems.Any())
            {
                return;
            }

            var translationProfile = new ProfileService().GetProfile(parameter);

            if (translationProfile == null)
            {
                return;
            }

            try
            {
                // Only the first entry's FileUri is passed to the translator.
                translationProfile.GetTranslator().DeleteFile(translationJobItems.First().FileUri);
                LanvodexLogger.Log.Info($"Deleted fileUri=\"{translationJobItems.First().FileUri}\" in lanvodex because item {translationJobItems.First().Path} ({translationJobItems.First().ItemId}) was deleted");

                // Queue entries are removed only after DeleteFile returns; if it throws, the catch
                // skips this loop and every entry stays queued.
                foreach (var item in translationJobItems)
                {
                    queue.Delete(item.Id);
                }
            }
            catch (Exception ex)
            {
                LanvodexLogger.Log.Error($"Error deleting item \"{translationJobItems.First().Path}\" ({translationJobItems.First().ItemId})", ex);
            }
        }

        public void OnItemSaved(object sender, EventArgs args)
        {
            if (args == null)
            {
                return;
            }

            var parameter = Event.ExtractParameter(args, 0) as Item;
            if (parameter == null)
            {
                return;
            }

            if (parameter.Database != null && parameter.Database.Name != "master")
            {
                return;
            }

            if (parameter.TemplateID == ModuleConstants.ProfileTemplateId)
            {
                var profile = new TranslationProfile(parameter);
                profile.GetAuditTrail().LogProfileChange(parameter, profile);
            }

            var currentPath = parameter.Paths.FullPath;

            var queue = new TranslationQueue();
            // Snapshot taken before any UpdatePath call changes the queue.
            foreach (var item in queue.GetAllItems(parameter.ID).ToList())
            {
                // Each entry has its own try, so one failing update does not stop the rest.
                try
                {
                    if (item.Path != currentPath)
                    {
                        LanvodexLogger.Log.Info($"Item path was updated from \"{item.Path}\" to \"{currentPath}\". ItemId={item.ItemId}, targetLanguage={item.TargetLanguage}");
                        // The in-memory path is set before the queue update, so if UpdatePath
                        // throws, the error log shows the new path.
                        item.Path = currentPath;
                        queue.UpdatePath(item, currentPath);
                    }
                }
                catch(Exception ex)
                {
                    LanvodexLogger.Log.Error($"Error updating item \"{item.Path}\" ({item.ItemId})", ex);
                }
            }
        }

        public void OnItemMoved(object sender, EventArgs args)
        {
            // A move changes the item's full path, so it reuses the save logic to resync queued
            // paths.
            this.OnItemSaved(sender, args);
        }
    }
}
