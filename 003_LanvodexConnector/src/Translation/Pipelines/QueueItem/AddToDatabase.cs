/*
 * Pipeline step that writes the context's source item into the translation queue for every target
 * language name and stores the resulting queue rows on the context. A failure is logged and turned
 * into an empty list, so later steps never see a null AddedItems.
 */
using System.Collections.Generic;
using System.Linq;
using Sitecore.Diagnostics;
using Lanvodex.Connector.Diagnostics;
using Lanvodex.Connector.Model;

namespace Lanvodex.Connector.Translation.Pipelines.QueueItem {
    public class AddToDatabase : IQueueItemProcessor {
        public void Process(QueueItemContext args) {
            Assert.ArgumentNotNull(args.SourceItem, "SourceItem");
            Assert.ArgumentNotNull(args.SourceLanguage, "SourceLanguage");
            Assert.ArgumentNotNull(args.TargetLanguages, "TargetLanguages");

            var queue = new TranslationQueue();
            try {
                args.AddedItems = queue.QueueItem(args.SourceItem, args.SourceLanguage.Name, args.TargetLanguages.Select(x=>x.Name));
            } catch (System.Exception e) {
                LanvodexLogger.Log.Error("Failed to add item to the queue", e);
                // Callers such as AddItemsToQueue pass AddedItems straight to AddRange, which
                // would throw on null.
                args.AddedItems = new List<QueuedItem>();
                return;
            }

            LanvodexLogger.Log.Info(string.Format("Item added to the database - {0}", args.SourceItem.Paths.FullPath));
        }
    }
}
